/*
 * Holds five strings and a bool, Ssdp_state, as a data contract, with value equality over all six
 * members, a hash over the same six and a copy routine. DeepClone() creates an empty instance and
 * DeepClone(obj) fills it.
 */
using System;
using System.Runtime.Serialization;

namespace Zenrera.Types
{
    [Serializable]
    [DataContract]
    public class SsdpInfo : IEquatable<SsdpInfo>, IDeepCloneable
    {
        /// <summary>
        /// The serialized keys mix cases: Unique_id and Friendly_name keep capitals while the rest
        /// are lowercase, so incoming payloads must match each key exactly.
        /// </summary>
        [DataMember(Name = "Unique_id")]
        public string Unique_id { get; set; }
        [DataMember(Name = "Friendly_name")]
        public string Friendly_name { get; set; }
        [DataMember(Name = "manufacturer")]
        public string Manufacturer { get; set; }
        [DataMember(Name = "manufacturer_url")]
        public string Manufacturer_url { get; set; }
        [DataMember(Name = "model")]
        public string Model { get; set; }
        [DataMember(Name = "ssdp_state")]
        public bool Ssdp_state { get; set; }

        public static bool operator ==(SsdpInfo left, SsdpInfo right)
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

        public static bool operator !=(SsdpInfo left, SsdpInfo right)
        {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as SsdpInfo);
        }

        public bool Equals(SsdpInfo other)
        {
            if (other is null)
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Runtime types must match exactly, so a subclass never equals a base instance.
            if (GetType() != other.GetType())
            {
                return false;
            }

            return Unique_id == other.Unique_id && Friendly_name == other.Friendly_name && Manufacturer == other.Manufacturer && Manufacturer_url == other.Manufacturer_url && Model == other.Model && Ssdp_state == other.Ssdp_state;
        }

        public override int GetHashCode()
        {
            // Each step shifts left two bits, ORs in hash >> 30 and adds the next hash. A null
            // string makes the int? sum null and ?? 0 restarts at 0, so with Model null only
            // Ssdp_state's hash is left; that last line has no ?? and always adds.
            int hash = Unique_id?.GetHashCode() ?? 0;
            hash = ((hash << 2 | hash >> (32 - 2)) + Friendly_name?.GetHashCode()) ?? 0;
            hash = ((hash << 2 | hash >> (32 - 2)) + Manufacturer?.GetHashCode()) ?? 0;
            hash = ((hash << 2 | hash >> (32 - 2)) + Manufacturer_url?.GetHashCode()) ?? 0;
            hash = ((hash << 2 | hash >> (32 - 2)) + Model?.GetHashCode()) ?? 0;
            hash = (hash << 2 | hash >> (32 - 2)) + Ssdp_state.GetHashCode();
            return hash;
        }

        /// <summary>
        /// obj must not be null; all six members are overwritten and obj is returned.
        /// </summary>
        public SsdpInfo DeepClone(SsdpInfo obj)
        {
            obj.Unique_id = this.Unique_id;
            obj.Friendly_name = this.Friendly_name;
            obj.Manufacturer = this.Manufacturer;
            obj.Manufacturer_url = this.Manufacturer_url;
            obj.Model = this.Model;
            obj.Ssdp_state = this.Ssdp_state;
            return obj;
        }

        public virtual object DeepClone()
        {
            return DeepClone(new SsdpInfo());
        }
    }
}
