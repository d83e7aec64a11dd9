using System.Collections.Generic;
using SV2.Types;

namespace SV2.Device.Interface
{
    /// <summary>
    /// The unit's own network interfaces, as the pipeline and the RS232 commands see them: the
    /// operating-system name of each interface, its address and its fully qualified domain name.
    /// </summary>
    public interface IUnitNetwork
    {
        /// <summary>
        /// Operating-system interface name (e.g. "eth0") of each interface of the unit.
        /// </summary>
        Dictionary<NetworkInterfaceId, string> GetNetworkInterfaceId();

        /// <summary>
        /// The unit's address on an interface, IPv6 or IPv4.
        /// </summary>
        string GetUnitAddress(NetworkInterfaceId networkInterface, bool isIPv6);

        /// <summary>
        /// The unit's fully qualified domain name on an interface.
        /// </summary>
        string GetFullyQualifiedDomainName(NetworkInterfaceId networkInterface);
    }
}
