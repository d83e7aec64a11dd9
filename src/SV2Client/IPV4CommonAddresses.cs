/*
 * Exposes fixed IPv4 addresses as static readonly fields, each parsed once from a literal string
 * by the static constructor before the class is first used.
 */
namespace SV2Client
{
    public static class IPV4CommonAddresses
    {
        public static readonly IPV4Address Loopback = null;

        /// <summary>
        /// The two ends of a multicast address range.
        /// </summary>
        public static readonly IPV4Address MulticastMinimum = null;
        public static readonly IPV4Address MulticastMaximum = null;

        static IPV4CommonAddresses()
        {
            IPV4Address.TryParse("127.0.0.1", out Loopback);
            IPV4Address.TryParse("224.0.1.0", out MulticastMinimum);
            IPV4Address.TryParse("239.255.255.255", out MulticastMaximum);
        }
    }
}
