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
    /// (by name), Lan2 the second, and Default is Lan1. An interface without an address of the
    /// asked family gives the loopback address.
    /// </summary>
    internal class UnitNetwork : IUnitNetwork
    {
        public Dictionary<NetworkInterfaceId, string> GetNetworkInterfaceId()
        {
            var ethernetInterfaces = GetEthernetInterfaces();
            var names = new Dictionary<NetworkInterfaceId, string>();
            if (ethernetInterfaces.Count > 0)
            {
                names[NetworkInterfaceId.Default] = ethernetInterfaces[0].Name;
                names[NetworkInterfaceId.Lan1] = ethernetInterfaces[0].Name;
            }
            if (ethernetInterfaces.Count > 1)
            {
                names[NetworkInterfaceId.Lan2] = ethernetInterfaces[1].Name;
            }
            return names;
        }

        public string GetUnitAddress(NetworkInterfaceId networkInterface, bool isIPv6)
        {
            AddressFamily family = isIPv6 ? AddressFamily.InterNetworkV6 : AddressFamily.InterNetwork;
            IPAddress address = null;
            if (GetNetworkInterfaceId().TryGetValue(networkInterface, out string name))
            {
                address = NetworkInterface.GetAllNetworkInterfaces().First(n => n.Name == name)
                    .GetIPProperties().UnicastAddresses.Select(u => u.Address)
                    .FirstOrDefault(a => a.AddressFamily == family && !a.IsIPv6LinkLocal);
            }
            address ??= isIPv6 ? IPAddress.IPv6Loopback : IPAddress.Loopback;
            return address.ToString();
        }

        public string GetFullyQualifiedDomainName(NetworkInterfaceId networkInterface)
        {
            string domainName = IPGlobalProperties.GetIPGlobalProperties().DomainName;
            string hostName = Dns.GetHostName();
            return string.IsNullOrEmpty(domainName) ? hostName : $"{hostName}.{domainName}";
        }

        private static List<NetworkInterface> GetEthernetInterfaces()
        {
            return NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
                .OrderBy(n => n.Name, StringComparer.Ordinal).ToList();
        }
    }
}
