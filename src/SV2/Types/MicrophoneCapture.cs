/*
 * Models a microphone capture module: a ModuleBase specialised with MicrophoneCaptureSettings that
 * adds a port index and a list of downstream modules. Equality and hashing build on the base
 * implementation and add PortIndex, and neither reads the Outs list. CanConnect limits what may be
 * attached on the Out side. DeepClone runs the base copy into the new instance before copying
 * PortIndex.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.Serialization;

namespace SV2.Types
{
    [Serializable]
    [DataContract]
    public class MicrophoneCapture : ModuleBase<MicrophoneCaptureSettings>, IOutModules, IEquatable<MicrophoneCapture>
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="MicrophoneCapture"/> class.
        /// </summary>
        public MicrophoneCapture()
        {
            // Starts empty rather than null. ToString still guards against null because the public
            // setter can replace the list.
            Outs = new List<IModule>();
        }
        #endregion

        #region Properties

        [DataMember]
        public int PortIndex { get; set; }

        /// <summary>
        /// Gets or sets the output specific IModules. (ex. the audio processor)
        /// </summary>
        [DataMember]
        public List<IModule> Outs { get; set; }
        #endregion

        #region Equality members

        public static bool operator ==(MicrophoneCapture left, MicrophoneCapture right)
        {
            if (ReferenceEquals(left, right))
            {
                return true;
            }
            if ((object)left == null || (object)right == null)
            {
                return false;
            }

            return left.Equals(right);
        }

        public static bool operator !=(MicrophoneCapture left, MicrophoneCapture right)
        {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as MicrophoneCapture);
        }

        /// <summary>
        /// Sends module-level comparison through the same exact-type check, then into the typed
        /// Equals below.
        /// </summary>
        public override bool Equals(IModule other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            if (GetType() != other.GetType())
            {
                // We're in inheritance hell...
                return false;
            }

            // Safe because Equal(object) tested that type of other is same as this
            return Equals(other as MicrophoneCapture);
        }

        public bool Equals(MicrophoneCapture other)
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
                // We're in inheritance hell...
                return false;
            }

            // The base comparison runs first and short-circuits, so PortIndex is checked only when
            // the inherited state already matches.
            return base.Equals(other) && PortIndex == other.PortIndex;
        }

        public override int GetHashCode()
        {
            var hash = base.GetHashCode();
            // Mixes the base hash with PortIndex. A base hash of 3 gives 3<<2 = 12 and 3>>30 = 0,
            // so the result is 12 plus PortIndex.
            hash = (hash << 2 | hash >> 30) + PortIndex.GetHashCode();
            return hash;
        }

        public override string ToString()
        {
            // A null Outs prints a count of "0". The ID list is whatever
            // FormatIDsFromModuleCollection returns for Outs.
            return base.ToString() + string.Format(CultureInfo.InvariantCulture, ", Port index = {0}, {1} Outputs: {2}", PortIndex, Outs?.Count.ToString() ?? "0", FormatIDsFromModuleCollection(Outs));
        }
        #endregion

        #region Implementation of IDeepCloneable

        /// <summary>
        /// Creates the concrete instance here so the protected overload and the base copy both fill
        /// the same MicrophoneCapture.
        /// </summary>
        public override object DeepClone()
        {
            return this.DeepClone(new MicrophoneCapture());
        }
        #endregion

        #region Implementation of IModule

        public override bool CanConnect(ModuleEndpoint endPoint, Type moduleType)
        {
            switch (endPoint)
            {
                case ModuleEndpoint.Out:
                    // Compares exact types, so subclasses of these two types are rejected. Every
                    // endpoint other than Out falls through to false.
                    return moduleType == typeof(AudioProcessorSource) || moduleType == typeof(AnalogAudioOutput);
            }

            return false;
        }
        #endregion

        protected MicrophoneCapture DeepClone(MicrophoneCapture obj)
        {
            if (obj is null)
            {
                return null;
            }

            // Inherited state is copied into the same target first, then PortIndex is added.
            base.DeepClone(obj);
            obj.PortIndex = PortIndex;
            return obj;
        }
    }
}
