/*
 * Holds the gain and mute state of one input port, and compares, hashes and clones all three
 * fields. DynamicSettings relies on this Equals when comparing its input arrays in order.
 */
using System;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;

namespace SV2.Types
{
    [Serializable]
    [DataContract]
    public class InputDynamicSettings
    {
        [DataMember] 
        public int PortIndex { get; set; }

        [DataMember]
        public int Gain { get; set; }

        [DataMember]
        public bool Mute { get; set; }

        public static bool operator ==(InputDynamicSettings left, InputDynamicSettings right)
        {
            if (object.ReferenceEquals(left, right))
            {
                return true;
            }
            // Only reached when the references differ, so a single null side here means unequal.
            if (((object)left == null) || ((object)right == (InputDynamicSettings)null))
            {
                return false;
            }
            return left.Equals(right);
        }

        public static bool operator !=(InputDynamicSettings left, InputDynamicSettings right)
        {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as InputDynamicSettings);
        }

        public bool Equals(InputDynamicSettings other)
        {
            if (object.ReferenceEquals(other, null))
                return false;
            if (object.ReferenceEquals(this, other))
                return true;
            // The same-type check stops a subclass from equalling a base instance, even with the
            // same port, gain and mute.
            return (this.GetType() == other.GetType()) && ((this.PortIndex == other.PortIndex 
                && this.Gain == other.Gain && this.Mute == other.Mute));
        }

        public override int GetHashCode()
        {
            // Starts from the port index, then for each field shifts left by two, ORs in the value
            // shifted right by 30, and adds the field's hash. Port 1, gain 2 and mute false give 4
            // + 2 = 6, then 24 + 0 = 24.
            var _hashCode = PortIndex.GetHashCode();
            _hashCode = (_hashCode << 2 | _hashCode >> 30) + Gain.GetHashCode();
            _hashCode = (_hashCode << 2 | _hashCode >> 30) + Mute.GetHashCode();
            return _hashCode;
        }

        public virtual object DeepClone()
        {
            return this.DeepClone(new InputDynamicSettings());
        }

        /// <summary>
        /// Writes into the given instance and returns it; DeepClone() supplies a new one.
        /// </summary>
        public InputDynamicSettings DeepClone(InputDynamicSettings obj)
        {
            obj.PortIndex = PortIndex;
            obj.Gain = this.Gain;
            obj.Mute = this.Mute;
            return obj;
        }
    }
}
