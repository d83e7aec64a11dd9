using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;

namespace SV2Client
{
    /// <summary>
    /// Provides methods which obtains the physical (also known as hardware/MAC)
    /// address based off a network IP address.  Currently works under Linux
    /// and Windows.
    /// </summary>
    public static class UnitPhysicalAddress
    {
        /// <summary>
        /// Linux uses the /proc/net/arp reader and Windows its own; any other platform throws
        /// NotSupportedException.
        /// </summary>
        public static Task<string> GetMACAddressAsync(string ip, CancellationToken token)
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                return UnitPhysicalAddressLinux.GetMACAddressAsync(ip, token);
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                return UnitPhysicalAddressWindows.GetMACAddressAsync(ip, token);
            }
            else
            {
                throw new NotSupportedException("Not supported on mobile platform");
            }
        }

        public static Task<string> GetMACAddressAsync(IPAddress ip, CancellationToken token)
        {
            return GetMACAddressAsync(ip.ToString(), token);
        }

        /// <summary>
        /// Produces twelve uppercase hex digits with no separators, e.g. bytes 0A-1B-2C-3D-4E-5F
        /// give "0A1B2C3D4E5F".
        /// </summary>
        public static string MACAddressToFormattedString(PhysicalAddress mac)
        {
            string physicalAddressStr = string.Empty;
            byte[] addrBytes = mac.GetAddressBytes();
            foreach (byte addrByte in addrBytes)
            {
                physicalAddressStr += addrByte.ToString("X2");
            }

            // An empty address yields the same all-zero string the lookups use for "not found".
            if(string.IsNullOrWhiteSpace(physicalAddressStr))
                return "000000000000";

            return physicalAddressStr;
        }
    }
}
