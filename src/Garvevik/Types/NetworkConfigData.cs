/*
 * Holds one network adapter's settings as a protobuf-net contract with thirteen numbered fields:
 * names, MAC, a DHCP flag, IPv4 and IPv6 address data, a metric and the link configuration. Value
 * equality compares every field, and GetHashCode folds the same fields into a 17/23 multiply-add,
 * so equal instances hash alike. The == operator deals with a null left side and then defers to
 * the typed Equals, which the object overload also reaches. DeepClone builds a default instance
 * and passes it to a protected overload that copies each field, so a derived class can pass its
 * own instance to reuse that copy.
 */
using System;
using System.Text;
using ProtoBuf;

namespace Garvevik.Types
{
    [ProtoContract]
    public class NetworkConfigData : IEquatable<NetworkConfigData>, IDeepCloneable
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NetworkConfigData"/> class.
        /// </summary>
        public NetworkConfigData()
        {
            // Every string starts empty rather than null, so a freshly built instance prints and
            // compares without null entries; UseDhcp and Ipv4Metric keep their defaults of false
            // and 0.
            AdapterName = string.Empty;
            DnsName = string.Empty;
            MacAddress = string.Empty;
            Ipv4Address = string.Empty;
            Ipv4BroadcastAddress = string.Empty;
            Ipv4Gateway = string.Empty;
            Ipv4NetMask = string.Empty;
            Ipv6Address = string.Empty;
            Ipv6NetMask = string.Empty;
            Ipv6Gateway = string.Empty;
            NetworkLinkConfiguration = NetworkLinkConfiguration.Automatic;
        }

        /// <summary>
        /// The ProtoMember numbers, not the declaration order, identify each field on the wire;
        /// changing or reusing one would stop earlier serialized data from mapping back to the same
        /// property.
        /// </summary>
        [ProtoMember(1)]
        public string AdapterName { get; set; }

        [ProtoMember(2)]
        public string DnsName { get; set; }

        [ProtoMember(3)]
        public string MacAddress { get; set; }

        [ProtoMember(4)]
        public bool UseDhcp { get; set; }

        [ProtoMember(5)]
        public string Ipv4Address { get; set; }

        [ProtoMember(6)]
        public string Ipv4BroadcastAddress { get; set; }

        [ProtoMember(7)]
        public string Ipv4Gateway { get; set; }

        [ProtoMember(8)]
        public string Ipv4NetMask { get; set; }

        [ProtoMember(9)]
        public int Ipv4Metric { get; set; }

        [ProtoMember(10)]
        public string Ipv6Address { get; set; }

        [ProtoMember(11)]
        public string Ipv6NetMask { get; set; }

        [ProtoMember(12)]
        public string Ipv6Gateway {get;set;}

        [ProtoMember(13)]
        public NetworkLinkConfiguration NetworkLinkConfiguration { get; set; }

        public static bool operator ==(NetworkConfigData left, NetworkConfigData right)
        {
            // A null left side equals only a null right side; otherwise the typed Equals decides,
            // and it also returns false for a null right side, so null == x and x == null agree.
            if (left is null)
            {
                return right is null;
            }
            return left.Equals(right);
        }

        public static bool operator !=(NetworkConfigData left, NetworkConfigData right) => !(left == right);

        public override bool Equals(object obj)
        {
            // The as cast turns any object that is not a NetworkConfigData into null, which the
            // typed Equals treats as unequal.
            return Equals(obj as NetworkConfigData);
        }

        public bool Equals(NetworkConfigData other)
        {
            var otherNullCheck = other is null;
            if (otherNullCheck)
            {
                return false;
            }

            var referenceCheck = ReferenceEquals(this, other);
            if (referenceCheck)
            {
                return true;
            }

            // Exact runtime types must match, so a derived instance never equals a base instance
            // even when all shared fields agree.
            var typeNullCheck = GetType() != other.GetType();
            if (typeNullCheck)
            {
                return false;
            }

            // Strings are compared by ordinal value with ==, so a difference in letter case in a
            // name or address makes two configurations unequal.
            return (AdapterName == other.AdapterName &&
                    DnsName == other.DnsName &&
                    MacAddress == other.MacAddress &&
                    UseDhcp == other.UseDhcp &&
                    Ipv4Address == other.Ipv4Address &&
                    Ipv4BroadcastAddress == other.Ipv4BroadcastAddress &&
                    Ipv4Gateway == other.Ipv4Gateway &&
                    Ipv4NetMask == other.Ipv4NetMask &&
                    Ipv4Metric == other.Ipv4Metric &&
                    Ipv6Address == other.Ipv6Address &&
                    Ipv6NetMask == other.Ipv6NetMask &&
                    Ipv6Gateway == other.Ipv6Gateway &&
                    NetworkLinkConfiguration == other.NetworkLinkConfiguration);
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            // unchecked lets the repeated multiply by 23 wrap past int.MaxValue instead of
            // throwing in a checked build; each step is hash = hash * 23 + fieldHash, starting
            // from 17.
            unchecked
            {
                var hash = 17;
                // A null string is skipped rather than hashed, so it adds no step at all; strings
                // left empty by the constructor are not null and do go through their step.
                if (AdapterName is not null)
                {
                    hash = hash * 23 + AdapterName.GetHashCode();
                }

                if (DnsName is not null)
                {
                    hash = hash * 23 + DnsName.GetHashCode();
                }

                if (MacAddress is not null)
                {
                    hash = hash * 23 + MacAddress.GetHashCode();
                }

                // bool hashes to 1 or 0, so if the three strings above were null, UseDhcp true
                // would give 17 * 23 + 1 = 392 here.
                hash = hash * 23 + UseDhcp.GetHashCode();

                if (Ipv4Address is not null)
                {
                    hash = hash * 23 + Ipv4Address.GetHashCode();
                }

                if (Ipv4BroadcastAddress is not null)
                {
                    hash = hash * 23 + Ipv4BroadcastAddress.GetHashCode();
                }

                if (Ipv4Gateway is not null)
                {
                    hash = hash * 23 + Ipv4Gateway.GetHashCode();
                }

                if (Ipv4NetMask is not null)
                {
                    hash = hash * 23 + Ipv4NetMask.GetHashCode();
                }

                hash = hash * 23 + Ipv4Metric.GetHashCode();

                if (Ipv6Address is not null)
                {
                    hash = hash * 23 + Ipv6Address.GetHashCode();
                }

                if (Ipv6NetMask is not null)
                {
                    hash = hash * 23 + Ipv6NetMask.GetHashCode();
                }

                if (Ipv6Gateway is not null)
                {
                    hash = hash * 23 + Ipv6Gateway.GetHashCode();
                }

                // The enum's hash comes from its underlying value, so two configurations with the
                // same link setting add the same amount at this last step.
                hash = hash * 23 + NetworkLinkConfiguration.GetHashCode();

                return hash;
            }
        }

        ///<inheritdoc/>
        public override string ToString()
        {
            var stringBuilder = new StringBuilder();

            // AppendLine with a null string writes only the line break, so a null property shows
            // as an empty value after its label; the final line is labelled UseAutoNeg and carries
            // the NetworkLinkConfiguration value.
            stringBuilder
                    .Append("AdapterName: ").AppendLine(AdapterName is not null ? AdapterName : null)
                    .Append("DnsName: ").AppendLine(DnsName is not null ? DnsName : null)
                    .Append("MacAddress: ").AppendLine(MacAddress is not null ? MacAddress : null)
                    .Append("UseDhcp: ").AppendLine(UseDhcp.ToString())
                    .Append("Ipv4Address: ").AppendLine(Ipv4Address is not null ? Ipv4Address : null)
                    .Append("Ipv4BroadcastAddress: ").AppendLine(Ipv4BroadcastAddress is not null ? Ipv4BroadcastAddress : null)
                    .Append("Ipv4Gateway: ").AppendLine(Ipv4Gateway is not null ? Ipv4Gateway : null)
                    .Append("Ipv4NetMask: ").AppendLine(Ipv4NetMask is not null ? Ipv4NetMask : null)
                    .Append("Ipv4Metric: ").AppendLine(Ipv4Metric.ToString())
                    .Append("Ipv6Address: ").AppendLine(Ipv6Address is not null ? Ipv6Address : null)
                    .Append("Ipv6NetMask: ").AppendLine(Ipv6NetMask is not null ? Ipv6NetMask : null)
                    .Append("Ipv6Gateway: ").AppendLine(Ipv6Gateway is not null ? Ipv6Gateway : null)
                    .Append("UseAutoNeg: ").AppendLine(NetworkLinkConfiguration.ToString())
                    ;

            return stringBuilder.ToString();
        }

        /// <inheritdoc/>
        public virtual object DeepClone()
        {
            return DeepClone(new NetworkConfigData());
        }

        /// <summary>
        /// Copies each field from this instance into obj and returns obj, or null when obj is null;
        /// strings are immutable and the other members are value types, so later changes to this
        /// instance do not reach the copy.
        /// </summary>
        protected NetworkConfigData DeepClone(NetworkConfigData obj)
        {
            if (obj == null)
            {
                return null;
            }

            obj.AdapterName = this.AdapterName;
            obj.DnsName = this.DnsName;
            obj.MacAddress = this.MacAddress;
            obj.UseDhcp = this.UseDhcp;
            obj.Ipv4Address = this.Ipv4Address;
            obj.Ipv4BroadcastAddress = this.Ipv4BroadcastAddress;
            obj.Ipv4Gateway = this.Ipv4Gateway;
            obj.Ipv4NetMask = this.Ipv4NetMask;
            obj.Ipv4Metric = this.Ipv4Metric;
            obj.Ipv6Address = this.Ipv6Address;
            obj.Ipv6NetMask = this.Ipv6NetMask;
            obj.Ipv6Gateway = this.Ipv6Gateway;
            obj.NetworkLinkConfiguration = this.NetworkLinkConfiguration;

            return obj;
        }
    }
}
