/*
 * Describes a device by UUID, link state, name and a few optional details, with value equality and
 * deep copying. Equality, hashing and cloning all use only Uuid, IsLinked and Name. Two instances
 * that differ only in ProductName, IPAddress or IsInEmergency therefore compare equal.
 */
using System;
using System.Runtime.Serialization;

namespace SV2.Types
{
    [DataContract]
    [Serializable]
    public class DeviceInformation : IEquatable<DeviceInformation>, IDeepCloneable
    {
        [DataMember]
        public bool IsLinked { get; set; } = false;

        /// <summary>
        /// Device UUID
        /// </summary>
        [DataMember]
        public string Uuid { get; set; }

        [DataMember(IsRequired = false)]
        public string Name { get; set; }

        [DataMember(IsRequired = false)]
        public string ProductName { get; set; }

        [DataMember(IsRequired = false)]
        public string IPAddress { get; set; }

        [DataMember(IsRequired = false)]
        public bool IsInEmergency { get; set; }

        public static bool operator ==(DeviceInformation left, DeviceInformation right)
        {
            if(ReferenceEquals(left, right))
            {
                return true;
            }

            if(ReferenceEquals(left, null) || ReferenceEquals(right, null))
            {
                return false;
            }

            return left.Equals(right);
        }

        public static bool operator !=(DeviceInformation left, DeviceInformation right)
        {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as DeviceInformation);
        }

        public bool Equals(DeviceInformation other)
        {
            if(other is null)
            {
                return false;
            }

            if(ReferenceEquals(this, other))
            {
                return true;
            }

            if(GetType() != other.GetType())
            {
                return false;
            }
            // The &= chain evaluates every comparison instead of stopping at the first mismatch.
            // The result is the same as a short-circuit && chain.
            bool areEqual = Uuid == other.Uuid;
            areEqual &= IsLinked == other.IsLinked;
            areEqual &= Name == other.Name;

            return areEqual;
        }

        public override int GetHashCode()
        {
            int hash = Uuid?.GetHashCode() ?? 0;

            // bool hashes to 1 for true and 0 for false, so the link state adds at most one at
            // this step.
            hash = ((hash << 2) | (hash >> 30)) + IsLinked.GetHashCode();
            hash = ((hash << 2) | (hash >> 30)) + (Name?.GetHashCode() ?? 0);
            return hash;
        }

        public virtual object DeepClone()
        {
            var  obj = new DeviceInformation();

            DeepClone(obj);

            return obj;
        }

        /// <summary>
        /// Copies the three properties that Equals uses onto obj and returns it. obj must not be
        /// null, because it is not checked.
        /// </summary>
        public DeviceInformation DeepClone(DeviceInformation obj)
        {
            obj.Uuid = Uuid;
            obj.IsLinked = IsLinked;
            obj.Name = Name;

            return obj;
        }
    }
}
