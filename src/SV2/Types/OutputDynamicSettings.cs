/*
 * Holds the volume and mute state of one output port, with value equality over all three fields
 * and a field-by-field clone. DynamicSettings compares its output arrays through this Equals.
 */
using System;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;

namespace SV2.Types
{
    [Serializable]
    [DataContract]
    public class OutputDynamicSettings
    {
        [DataMember] 
        public int PortIndex { get; set; }

        [DataMember]
        public int Volume { get; set; }

        [DataMember]
        public bool Mute { get; set; }

        public static bool operator ==(OutputDynamicSettings left, OutputDynamicSettings right)
        {
            if (object.ReferenceEquals(left, right))
            {
                return true;
            }
            // Only reached when the references differ, so a single null side here means unequal.
            if (((object)left == null) || ((object)right == (OutputDynamicSettings)null))
            {
                return false;
            }
            return left.Equals(right);
        }

        public static bool operator !=(OutputDynamicSettings left, OutputDynamicSettings right)
        {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as OutputDynamicSettings);
        }

        public bool Equals(OutputDynamicSettings other)
        {
            if (object.ReferenceEquals(other, null))
                return false;
            if (object.ReferenceEquals(this, other))
                return true;
            // The same-type check stops a subclass from equalling a base instance. Mute and Volume
            // are compared in the reverse of their hashing order, which does not change the
            // result.
            return (this.GetType() == other.GetType()) && ((this.PortIndex == other.PortIndex
                && this.Mute == other.Mute && this.Volume == other.Volume));
        }

        public override int GetHashCode()
        {
            // Port 2, volume 10 and mute true give 8 + 10 = 18, then 72 + 1 = 73. Each step shifts
            // left by two, ORs in the value shifted right by 30, and adds the field's hash.
            var _hashCode = PortIndex.GetHashCode();
            _hashCode = (_hashCode << 2 | _hashCode >> 30) + Volume.GetHashCode();
            _hashCode = (_hashCode << 2 | _hashCode >> 30) + Mute.GetHashCode();
            return _hashCode;
        }

        public virtual object DeepClone()
        {
            return this.DeepClone(new OutputDynamicSettings());
        }

        /// <summary>
        /// Fills and returns the given instance; DeepClone() passes a new one.
        /// </summary>
        public OutputDynamicSettings DeepClone(OutputDynamicSettings obj)
        {
            obj.PortIndex = this.PortIndex;
            obj.Volume = Volume;
            obj.Mute = this.Mute;
            return obj;
        }
    }
}
