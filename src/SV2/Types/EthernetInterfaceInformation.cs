/*
 * Snapshot of one network interface: operational status, hardware address, IPv4 address and a list
 * of IPv6 addresses. Equality compares all four, with the IPv6 list compared in order. The hash
 * leaves the list out, and a deep copy gets its own list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace SV2.Types
{
    /// <summary>
    /// State of a network interface of the unit: status, hardware address and addresses.
    /// </summary>
    [Serializable]
    [DataContract]
    public class EthernetInterfaceInformation : IEquatable<EthernetInterfaceInformation>, IDeepCloneable
    {
        [DataMember]
        public OperationalStatus OperationalStatus { get; set; }
        [DataMember]
        public string PhysicalAddress { get; set; }
        /// <summary>
        /// Starts as an empty string rather than null, so a new instance equals another new
        /// instance.
        /// </summary>
        [DataMember]
        public string Ipv4Address { get; set; } = string.Empty;
        [DataMember]
        public List<string> Ipv6Addresses { get; set; } = new List<string>();

        public static bool operator ==(EthernetInterfaceInformation left, EthernetInterfaceInformation right) => left?.Equals(right) ?? right is null;

        public static bool operator !=(EthernetInterfaceInformation left, EthernetInterfaceInformation right) => !(left == right);

        public override bool Equals(object obj) => Equals(obj as EthernetInterfaceInformation);

        public bool Equals(EthernetInterfaceInformation other)
        {
            // A null IPv6 list counts as empty, so null and an empty list compare equal. The order
            // of addresses matters: [a, b] and [b, a] are not equal.
            return other is not null && OperationalStatus == other.OperationalStatus && PhysicalAddress == other.PhysicalAddress
                && Ipv4Address == other.Ipv4Address && (Ipv6Addresses ?? new List<string>()).SequenceEqual(other.Ipv6Addresses ?? new List<string>());
        }

        /// <summary>
        /// The IPv6 list is left out of the hash. Equal objects still hash alike, because every
        /// member used here is also checked by Equals.
        /// </summary>
        public override int GetHashCode() => HashCode.Combine(OperationalStatus, PhysicalAddress, Ipv4Address);

        /// <summary>
        /// A new list is made, so adding to the copy's IPv6 addresses leaves the original
        /// untouched. A null list stays null rather than becoming empty.
        /// </summary>
        public object DeepClone() => new EthernetInterfaceInformation
        {
            OperationalStatus = OperationalStatus,
            PhysicalAddress = PhysicalAddress,
            Ipv4Address = Ipv4Address,
            Ipv6Addresses = Ipv6Addresses == null ? null : new List<string>(Ipv6Addresses),
        };
    }
}
