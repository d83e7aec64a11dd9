/*
 * Models an analog audio output port: a sink with one upstream module In and a PortIndex that
 * selects the port. It accepts audio only from capture modules and offers no output endpoint.
 * Equality adds PortIndex to the base comparison, and the hash uses PortIndex alone. Cloning
 * copies PortIndex but not In.
 */
using System;
using System.Globalization;
using System.Runtime.Serialization;

namespace SV2.Types
{
    [Serializable]
    [DataContract]
    public class AnalogAudioOutput : ModuleBase<AnalogAudioOutputSettings>, IInModule
    {
        public AnalogAudioOutput()
        {
        }

        #region Properties

        [DataMember]
        public int PortIndex { get; set; }

        [DataMember]
        public IModule In { get; set; }

        #endregion

        #region Operators

        public static bool operator ==(AnalogAudioOutput left, AnalogAudioOutput right)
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

        public static bool operator !=(AnalogAudioOutput left, AnalogAudioOutput right)
        {
            return !(left == right);
        }

        #endregion

        #region Overrides of ModuleBase<AnalogAudioOutputSettings>

        public override bool Equals(Object obj)
        {
            return Equals(obj as AnalogAudioOutput);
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

            return Equals(other as AnalogAudioOutput);
        }
        public bool Equals(AnalogAudioOutput other)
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

            // In is not part of equality. For example, two outputs that are equal in the base but
            // have PortIndex 1 and 2 are unequal.
            return base.Equals(other) && this.PortIndex == other.PortIndex;
        }

        /// <summary>
        /// Hashes PortIndex only. Objects that are equal under Equals share a PortIndex, so they
        /// always share a hash, but outputs on the same port collide.
        /// </summary>
        public override int GetHashCode()
        {
            return PortIndex.GetHashCode();
        }

        public override string ToString()
        {
            return base.ToString() +
                   string.Format(CultureInfo.InvariantCulture, ", Port index = {0}, Input: {1}", PortIndex, In?.ModuleID.ToString() ?? "none");
        }

        public override object DeepClone()
        {
            return DeepClone(new AnalogAudioOutput());
        }
        public override bool CanConnect(ModuleEndpoint endPoint, Type moduleType)
        {
            switch (endPoint)
            {
                case ModuleEndpoint.In:
                    return ((moduleType == typeof(AudioCapture)) || (moduleType == typeof(AnalogAudioCapture)) || (moduleType == typeof(MicrophoneCapture)));
                case ModuleEndpoint.Out:
                    // An output endpoint is never allowed, so this case falls through to the final
                    // false.
                    break;
            }
            return false;
        }

        #endregion

        /// <summary>
        /// Lets the inherited overload copy the base part into the given instance first and then
        /// adds PortIndex; In is not set here. A null target returns null.
        /// </summary>
        protected AnalogAudioOutput DeepClone(AnalogAudioOutput obj)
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
