using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using SV2.Types;

namespace SV2.Device.Interface
{
    /// <summary>
    /// The unit's network read from the operating system. Lan1 is the first Ethernet interface
    /// (by name), Lan2 the second, and Default is Lan1; a unit without Ethernet interfaces has its
    /// loopback interface as Lan1. An interface without an address of the asked family gives the
    /// loopback address.
    /// </summary>
    internal class UnitNetwork : IUnitNetwork
    {
        public Dictionary<NetworkInterfaceId, string> GetNetworkInterfaceId()
        {
            var unitInterfaces = GetUnitInterfaces();
            var names = new Dictionary<NetworkInterfaceId, string>();
            if (unitInterfaces.Count > 0)
            {
                names[NetworkInterfaceId.Default] = unitInterfaces[0].Name;
                names[NetworkInterfaceId.Lan1] = unitInterfaces[0].Name;
            }
            if (unitInterfaces.Count > 1)
            {
                names[NetworkInterfaceId.Lan2] = unitInterfaces[1].Name;
            }
            return names;
        }

        public string GetUnitAddress(NetworkInterfaceId networkInterface, bool isIPv6)
        {
            AddressFamily family = isIPv6 ? AddressFamily.InterNetworkV6 : AddressFamily.InterNetwork;
            IPAddress address = GetAddresses(networkInterface).FirstOrDefault(a => a.AddressFamily == family && !a.IsIPv6LinkLocal);
            address ??= isIPv6 ? IPAddress.IPv6Loopback : IPAddress.Loopback;
            return address.ToString();
        }

        public string GetFullyQualifiedDomainName(NetworkInterfaceId networkInterface)
        {
            string domainName = IPGlobalProperties.GetIPGlobalProperties().DomainName;
            string hostName = Dns.GetHostName();
            return string.IsNullOrEmpty(domainName) ? hostName : $"{hostName}.{domainName}";
        }

        /// <summary>
        /// The state and addresses of an interface, as the pipeline is given them when a pipeline
        /// is applied; null when the unit has no such interface.
        /// </summary>
        public EthernetInterfaceInformation GetEthernetInterfaceInformation(NetworkInterfaceId networkInterface)
        {
            NetworkInterface unitInterface = GetUnitInterface(networkInterface);
            if (unitInterface == null)
            {
                return null;
            }
            var addresses = unitInterface.GetIPProperties().UnicastAddresses.Select(u => u.Address).ToList();
            return new EthernetInterfaceInformation
            {
                PhysicalAddress = unitInterface.GetPhysicalAddress().ToString(),
                Ipv4Address = addresses.FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork)?.ToString() ?? string.Empty,
                Ipv6Addresses = addresses.Where(a => a.AddressFamily == AddressFamily.InterNetworkV6).Select(a => a.ToString()).ToList(),
            };
        }

        private IEnumerable<IPAddress> GetAddresses(NetworkInterfaceId networkInterface)
        {
            return GetUnitInterface(networkInterface)?.GetIPProperties().UnicastAddresses.Select(u => u.Address) ?? Enumerable.Empty<IPAddress>();
        }

        private NetworkInterface GetUnitInterface(NetworkInterfaceId networkInterface)
        {
            return GetNetworkInterfaceId().TryGetValue(networkInterface, out string name)
                ? NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(n => n.Name == name)
                : null;
        }

        private static List<NetworkInterface> GetUnitInterfaces()
        {
            var all = NetworkInterface.GetAllNetworkInterfaces();
            var ethernet = all.Where(n => n.NetworkInterfaceType == NetworkInterfaceType.Ethernet);
            if (!ethernet.Any())
            {
                ethernet = all.Where(n => n.NetworkInterfaceType == NetworkInterfaceType.Loopback);
            }
            return ethernet.OrderBy(n => n.Name, StringComparer.Ordinal).ToList();
        }
    }
}
