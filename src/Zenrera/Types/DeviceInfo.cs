/*
 * Carries eight string properties describing a device as a data contract, with value equality, a
 * matching hash and a copy routine. Equals compares all eight with string ==, and GetHashCode
 * folds the same eight, so equal instances always hash alike. DeepClone() creates an empty
 * instance and passes it to DeepClone(obj), which fills it.
 */
using System;
using System.Runtime.Serialization;

namespace Zenrera.Types
{
    [Serializable]
    [DataContract]
    public class DeviceInfo : IEquatable<DeviceInfo>, IDeepCloneable
    {
        /// <summary>
        /// Without a Name, each member is serialized under its property name as written.
        /// </summary>
        [DataMember]
        public string Vendor { get; set; }
        [DataMember]
        public string Model { get; set; }
        [DataMember]
        public string Submodel { get; set; }
        [DataMember]
        public string Serialnumber { get; set; }
        [DataMember]
        public string Hwrev { get; set; }
        [DataMember]
        public string General { get; set; }
        [DataMember]
        public string Mac { get; set; }
        [DataMember(IsRequired = false)]
        public string FriendlyName { get; set; }

        /// <summary>
        /// Two nulls are equal and a null against an instance is not; otherwise Equals decides.
        /// </summary>
        public static bool operator ==(DeviceInfo left, DeviceInfo right)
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

        public static bool operator !=(DeviceInfo left, DeviceInfo right)
        {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as DeviceInfo);
        }

        public bool Equals(DeviceInfo other)
        {
            if (other is null)
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Runtime types must match exactly, so a subclass instance never equals a plain
            // DeviceInfo, even with identical fields.
            if (GetType() != other.GetType())
            {
                return false;
            }

            return Vendor == other.Vendor && Model == other.Model && Submodel == other.Submodel && Serialnumber == other.Serialnumber && Hwrev == other.Hwrev && General == other.General && FriendlyName == other.FriendlyName && Mac == other.Mac;
        }

        public override int GetHashCode()
        {
            // Each step shifts the running hash left two bits, ORs in hash >> 30 and adds the next
            // field's hash. A null field makes the int? sum null, so ?? 0 resets the hash to 0 and
            // drops everything folded in before it.
            int hash = Vendor?.GetHashCode() ?? 0;
            hash = ((hash << 2 | hash >> (32 - 2)) + Model?.GetHashCode()) ?? 0;
            hash = ((hash << 2 | hash >> (32 - 2)) + Submodel?.GetHashCode()) ?? 0;
            hash = ((hash << 2 | hash >> (32 - 2)) + Serialnumber?.GetHashCode()) ?? 0;
            hash = ((hash << 2 | hash >> (32 - 2)) + Hwrev?.GetHashCode()) ?? 0;
            hash = ((hash << 2 | hash >> (32 - 2)) + Mac?.GetHashCode()) ?? 0;
            hash = ((hash << 2 | hash >> (32 - 2)) + General?.GetHashCode()) ?? 0;
            hash = ((hash << 2 | hash >> (32 - 2)) + FriendlyName?.GetHashCode()) ?? 0;
            return hash;
        }

        /// <summary>
        /// Overwrites every property of obj, which must not be null, and returns it; strings are
        /// immutable, so sharing the references still gives an independent copy.
        /// </summary>
        public DeviceInfo DeepClone(DeviceInfo obj)
        {
            obj.Vendor = this.Vendor;
            obj.Model = this.Model;
            obj.Submodel = this.Submodel;
            obj.Serialnumber = this.Serialnumber;
            obj.Hwrev = this.Hwrev;
            obj.Mac = this.Mac;
            obj.General = this.General;
            obj.FriendlyName = this.FriendlyName;
            return obj;
        }

        public virtual object DeepClone()
        {
            return DeepClone(new DeviceInfo());
        }
    }
}
