/*
 * Models a processing node in a module graph that takes several inputs and feeds several outputs,
 * each held as an IModule in its own list. CanConnect limits inputs to video or audio processor
 * sources and outputs to encoders or a local video output. The equality members compare only what
 * the base module compares, so the connection lists never affect equality or hashing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.Serialization;

namespace SV2.Types
{
    [Serializable]
    [DataContract]
    public class AVProcessor : ModuleBase<AVProcessorSettings>, IInModules, IOutModules
    {
        /// <summary>
        /// Both lists start empty rather than null, so connections can be added at once; ToString
        /// still guards against null because the setters accept it.
        /// </summary>
        public AVProcessor()
        {
            Ins = new List<IModule>();
            Outs = new List<IModule>();
        }

        #region Properties

        [DataMember]
        public List<IModule> Ins { get; set; }

        [DataMember]
        public List<IModule> Outs { get; set; }

        #endregion

        #region Operators

        /// <summary>
        /// Handles identical references and a null on either side before delegating, so two null
        /// references compare true and a single null compares false without a
        /// NullReferenceException.
        /// </summary>
        public static bool operator ==(AVProcessor left, AVProcessor right)
        {
            if (ReferenceEquals(left, right))
            {
                return true;
            }
            if (left is null || right is null)
            {
                return false;
            }
            return left.Equals(right);
        }
        public static bool operator !=(AVProcessor left, AVProcessor right)
        {
            return !(left == right);
        }

        #endregion

        #region Overrides of ModuleBase<AVProcessorSettings>

        public override bool Equals(Object obj)
        {
            return Equals(obj as AVProcessor);
        }

        /// <summary>
        /// Requires the exact same runtime type, so an instance of a subclass never equals a plain
        /// AVProcessor even when the base data matches.
        /// </summary>
        public override bool Equals(IModule other)
        {
            if (other is null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            if (GetType() != other.GetType())
            {
                return false;
            }

            return Equals(other as AVProcessor);
        }
        public bool Equals(AVProcessor other)
        {
            if (other is null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            if (GetType() != other.GetType())
            {
                return false;
            }

            // Ins and Outs are not compared, which keeps equality consistent with GetHashCode
            // delegating to the base.
            return base.Equals(other);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override string ToString()
        {
            return base.ToString() + 
                string.Format(CultureInfo.InvariantCulture, ", {0} Inputs : {1}, {2} Outputs : {3}", Ins?.Count ?? 0, FormatIDsFromModuleCollection(Ins), Outs?.Count ?? 0, FormatIDsFromModuleCollection(Outs));
        }

        public override object DeepClone()
        {
            return DeepClone(new AVProcessor());
        }
        public override bool CanConnect(ModuleEndpoint endPoint, Type moduleType)
        {
            switch (endPoint)
            {
                case ModuleEndpoint.In:
                    return ((moduleType == typeof(VideoProcessorSource)) || (moduleType == typeof(AudioProcessorSource)));
                case ModuleEndpoint.Out:
                    // This output is matched by simple type name rather than by type, so any type
                    // named LocalVideoOutput in any namespace is accepted.
                    return ((moduleType == typeof(Encoder)) || (moduleType.Name=="LocalVideoOutput"));
            }
            return false;
        }

        #endregion
    }
}
