/*
 * Models an audio capture input that is identified by PortIndex and can feed several downstream
 * modules held in Outs. It is a pure source: CanConnect refuses every input and allows outputs
 * only to audio processor sources or analog audio outputs. Equality adds PortIndex to the base
 * comparison and the hash uses PortIndex alone. A clone copies PortIndex but starts with an empty
 * Outs list.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.Serialization;

namespace SV2.Types
{
    [Serializable]
    [DataContract]
    public class AudioCapture : ModuleBase<AudioCaptureSettings>, IOutModules
    {
        /// <summary>
        /// Outs starts empty so connections can be appended. DeepClone relies on this to give the
        /// copy its own empty list.
        /// </summary>
        public AudioCapture()
        {
            Outs = new List<IModule>();
        }

        #region Properties

        [DataMember]
        public int PortIndex { get; set; }

        [DataMember]
        public List<IModule> Outs { get; set; }

        #endregion

        #region Operators

        public static bool operator ==(AudioCapture left, AudioCapture right)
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

        public static bool operator !=(AudioCapture left, AudioCapture right)
        {
            return !(left == right);
        }

        #endregion

        #region Overrides of ModuleBase<AudioCaptureSettings>

        public override bool Equals(Object obj)
        {
            return Equals(obj as AudioCapture);
        }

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

            return Equals(other as AudioCapture);
        }
        public bool Equals(AudioCapture other)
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

            // Outs is not compared, so two captures with the same base data and PortIndex are
            // equal whatever they feed.
            return base.Equals(other) && this.PortIndex == other.PortIndex;
        }

        public override int GetHashCode()
        {
            return PortIndex.GetHashCode();
        }

        public override string ToString()
        {
            return base.ToString() +
                string.Format(CultureInfo.InvariantCulture, ", Port index = {0}, {1} Outputs: {2}", PortIndex, Outs?.Count ?? 0, FormatIDsFromModuleCollection(Outs));
        }

        public override object DeepClone()
        {
            return DeepClone(new AudioCapture());
        }

        public override bool CanConnect(ModuleEndpoint endPoint, Type moduleType)
        {
            switch (endPoint)
            {
                case ModuleEndpoint.In:
                    // Inputs are never allowed; this break leads to the final false.
                    break;
                case ModuleEndpoint.Out:
                    return (moduleType == typeof(AudioProcessorSource) || moduleType == typeof(AnalogAudioOutput));
            }
            return false;
        }

        #endregion

        /// <summary>
        /// Fills a caller-provided instance. The inherited overload copies the base part, then
        /// PortIndex is set. Outs is not copied, so the clone keeps the empty list from its
        /// constructor. A null argument returns null.
        /// </summary>
        protected AudioCapture DeepClone(AudioCapture obj)
        {
            if (obj == null)
            {
                return null;
            }

            base.DeepClone(obj);
            obj.PortIndex = PortIndex;
            return obj;
        }
    }
}
