/*
 * Exposes two fixed, read-only labels for automatic IPv4 and IPv6 addresses.
 */
namespace SV2.Types
{
    public static class StreamSourceAddressAutomatic
    {
        public static string Ipv4 { get; } = "Automatic IPv4";
        public static string Ipv6 { get; } = "Automatic IPv6";
    }
}
