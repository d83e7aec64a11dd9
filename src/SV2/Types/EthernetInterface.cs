/*
 * Holds the IPv4 address and DNS domain of the unit's Ethernet interface, and compares, hashes and
 * copies instances by those two strings.
 */
using System;
using System.Runtime.Serialization;

namespace SV2.Types
{
    /// <summary>
    /// Network settings of the unit's Ethernet interface.
    /// </summary>
    [Serializable]
    [DataContract]
    public class EthernetInterface : IEquatable<EthernetInterface>, IDeepCloneable
    {
        [DataMember]
        public string Ipv4Address { get; set; }
        [DataMember]
        public string DnsDomain { get; set; }

        /// <summary>
        /// Two nulls are equal, and a null left side equals only a null right side. Otherwise
        /// Equals decides, and it gives false for a null right side.
        /// </summary>
        public static bool operator ==(EthernetInterface left, EthernetInterface right) => left?.Equals(right) ?? right is null;

        public static bool operator !=(EthernetInterface left, EthernetInterface right) => !(left == right);

        public override bool Equals(object obj) => Equals(obj as EthernetInterface);

        /// <summary>
        /// Ordinal string equality, so addresses that differ only in letter case do not match.
        /// </summary>
        public bool Equals(EthernetInterface other) => other is not null && Ipv4Address == other.Ipv4Address && DnsDomain == other.DnsDomain;

        public override int GetHashCode() => HashCode.Combine(Ipv4Address, DnsDomain);

        /// <summary>
        /// Strings are immutable, so copying the two fields gives a fully independent copy.
        /// </summary>
        public object DeepClone() => new EthernetInterface { Ipv4Address = Ipv4Address, DnsDomain = DnsDomain };
    }
}
