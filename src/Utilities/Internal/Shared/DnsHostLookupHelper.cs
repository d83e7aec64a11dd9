/*
 * Resolves a host name to IP address strings, first checking its form with a regex and then giving
 * the DNS lookup at most 500 ms. The IPv4 and IPv6 wrappers pass a family filter to
 * TryGetHostAddresses, which runs Dns.GetHostAddresses on a thread-pool task, waits, and keeps
 * only addresses of that family, or both IPv4 and IPv6 when Unspecified. It returns true only when
 * at least one address is left.
 */
using System;
using System.Text.RegularExpressions;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace Utilities.Internal.Shared
{
    internal static class DnsHostLookupHelper
    {
        private static Regex regex = new Regex(@"^((?!-)(?!_)[-_a-zA-Z0-9]*(?<!-)(?<!_)\.)+([a-zA-Z]{2,63})$", RegexOptions.Compiled);
        /// <summary>
        /// Checks <paramref name="host"/> to determine if it is a valid hostname as specified by RFC1035.
        /// </summary>
        /// <param name="host">A hostname</param>
        /// <returns>True if <paramref name="host"/> is valid hostname, False otherwise</returns>
        public static bool IsHostValid(string host)
        {
            if(String.IsNullOrWhiteSpace(host))
            {
                return false;
            }

            return regex.IsMatch(host);

        }

        public static bool TryGetHostAddressesIPv4(string host, out string[] addresses)
        {
            return TryGetHostAddresses(host, out addresses, AddressFamily.InterNetwork);
        }

        public static bool TryGetHostAddressesIPv6(string host, out string[] addresses)
        {
            return TryGetHostAddresses(host, out addresses, AddressFamily.InterNetworkV6);
        }

        public static bool TryGetHostAddresses(string host, out string[] addresses, AddressFamily family = AddressFamily.Unspecified)
        {
            bool ret = false;

            if (IsHostValid(host))
            {
                string[] tempAddresses = null;

                bool supportsIPv6 = System.Net.Sockets.Socket.OSSupportsIPv6;
                Console.WriteLine($"Supports IPv6: {supportsIPv6}");

                IPAddress[] result = null;

                var task = Task.Factory.StartNew(() =>
                        {
                            try
                            {

                                return Dns.GetHostAddresses(host);
                            }
                            catch (SocketException)
                            {
                                // A null result is how a failed lookup reaches the caller, the
                                // same as a timeout.
                                return null;
                            }
                            catch (ArgumentOutOfRangeException)
                            {
                            }

                            return null;
                        }, CancellationToken.None, TaskCreationOptions.DenyChildAttach, TaskScheduler.Default);

                // On timeout the task keeps running in the background, result stays null, and the
                // method returns false.
                if (task.Wait(500))
                {
                    result = task.Result;
                }

                if (result != null)
                {
                    if (family != AddressFamily.Unspecified)
                    {
                        tempAddresses = result.Where(ip => ip.AddressFamily == family).Select(ip => ip.ToString()).ToArray();
                    }
                    else
                    {
                        tempAddresses = result.Where(ip => ip.AddressFamily == AddressFamily.InterNetwork || ip.AddressFamily == AddressFamily.InterNetworkV6).Select(ip => ip.ToString()).ToArray();
                    }

                    ret = tempAddresses.Any();
                }

                // Null when the lookup failed or timed out; an empty array when it resolved but no
                // address had the requested family.
                addresses = tempAddresses;
            }
            else
            {
                addresses = null;
            }

            return ret;
        }
    }
}
