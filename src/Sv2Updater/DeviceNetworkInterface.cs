namespace Sv2Updater
{
    /// <summary>
    /// One network interface of the unit as GET /api/shared/networkinterfaces lists it, with the
    /// names that the static and DHCP IPv4 requests set.
    /// </summary>
    public class DeviceNetworkInterface
    {
        public string InterfaceName { get; set; }
        public bool Dhcp { get; set; }
        public string IPAddress { get; set; }
        public string Netmask { get; set; }
        public string Gateway { get; set; }
        public string DNSServerNames { get; set; }
    }
}
