/*
 * Exposes an IPv6 loopback address, parsed once from a literal string by the static constructor.
 */
namespace SV2Client
{
    public static class IPV6CommonAddresses
    {
        public static readonly IPV6Address Loopback = null;

        static IPV6CommonAddresses()
        {
            IPV6Address.TryParse("0.0.0.0.0.0.0.1", out Loopback);
        }
    }
}
