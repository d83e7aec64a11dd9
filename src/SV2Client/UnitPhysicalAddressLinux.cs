/*
 * Finds the hardware address for an IP by reading the kernel's ARP table text file line by line.
 * It matches the first column against the address text and returns the fourth column, upper-cased
 * with colons removed. A miss, an all-zero entry or cancellation yields twelve zeros instead of an
 * error.
 */
using System.Net;

namespace SV2Client
{
    static class UnitPhysicalAddressLinux
    {
        public static Task<string> GetMACAddressAsync(string ip, CancellationToken token)
        {
            // IPAddress.Parse throws FormatException on bad text before the file is opened.
            return GetMACAddressAsync(IPAddress.Parse(ip), token);
        }

        private static readonly String ArpPath = "/proc/net/arp";

        /// <summary>
        /// Obtains a MAC address based upon an IP address if seen on the local LAN segment.
        /// </summary>
        /// <param name="ip"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        public static async Task<string> GetMACAddressAsync(IPAddress ip, CancellationToken token)
        {
            if (token.IsCancellationRequested)
            {
                return "000000000000";
            }

            using (StreamReader file = new StreamReader(ArpPath))
            {
                //First line is header
                await file.ReadLineAsync().ConfigureAwait(false);

                string line;
                string addressIP = ip.ToString();
                // Cancellation is checked once per line; it ends the scan and falls through to the
                // zero result.
                while ((line = await file.ReadLineAsync().ConfigureAwait(false)) != null && !token.IsCancellationRequested)
                {
                    string[] split = line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    if (split[0] == addressIP)
                    {
                        // Entries that are still resolving hold an all-zero address; these are
                        // skipped and the scan goes on.
                        if (split.Length >= 4 && split[3] != "00:00:00:00:00:00")
                        {
                            return split[3].ToUpperInvariant().Replace(":", String.Empty);
                        }
                    }
                }
            }

            return "000000000000";
        }
    }
}
