/*
 * Turns a host name into one of five outcomes. Lookup failures end as DNS_NO_NETWORK or DNS_FAIL
 * before any ping is sent. Otherwise the final status of each address is combined, and one success
 * is enough for SUCCESS.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Utilities.Device.Core
{
    /// <summary>
    /// Reachability of a host: its name is resolved, then every address is pinged at once,
    /// count times, interval apart, within timeout overall.
    /// </summary>
    public static class LinuxPing
    {
        public enum LinuxPingResultValue
        {
            SUCCESS,
            FAILED,
            DNS_FAIL,
            DNS_NO_NETWORK,
            TIMEDOUT
        }

        public static LinuxPingResultValue ConcurrentPing(string host, int count, TimeSpan timeout, TimeSpan interval)
        {
            IPAddress[] addresses;
            try
            {
                addresses = Dns.GetHostAddresses(host);
            }
            catch (SocketException e) when (e.SocketErrorCode == SocketError.NetworkDown || e.SocketErrorCode == SocketError.NetworkUnreachable)
            {
                return LinuxPingResultValue.DNS_NO_NETWORK;
            }
            catch (Exception)
            {
                return LinuxPingResultValue.DNS_FAIL;
            }
            if (addresses.Length == 0)
            {
                return LinuxPingResultValue.DNS_FAIL;
            }

            var pings = addresses.Select(address => Task.Run(() => PingAddress(address, count, timeout, interval))).ToArray();
            // All the tasks share timeout plus one second. Each send may itself wait up to
            // timeout, so with timeout 2 s and interval 1 s an address that fails once has spent
            // about 3 s before its second send. Such slower runs end as TIMEDOUT here, and their
            // tasks go on running.
            if (!Task.WaitAll(pings, timeout + TimeSpan.FromSeconds(1)))
            {
                return LinuxPingResultValue.TIMEDOUT;
            }
            if (pings.Any(p => p.Result == IPStatus.Success))
            {
                return LinuxPingResultValue.SUCCESS;
            }
            // With no success, TIMEDOUT needs every address to end on TimedOut. Any other mix
            // gives FAILED, for example one TimedOut and one DestinationHostUnreachable.
            return pings.All(p => p.Result == IPStatus.TimedOut) ? LinuxPingResultValue.TIMEDOUT : LinuxPingResultValue.FAILED;
        }

        private static IPStatus PingAddress(IPAddress address, int count, TimeSpan timeout, TimeSpan interval)
        {
            // Unknown is what comes back when count is 0, so that no send happens, and it also
            // stands for a send that threw.
            IPStatus status = IPStatus.Unknown;
            using (var ping = new Ping())
            {
                for (int i = 0; i < count; i++)
                {
                    try
                    {
                        status = ping.Send(address, (int)timeout.TotalMilliseconds).Status;
                    }
                    catch (PingException)
                    {
                        status = IPStatus.Unknown;
                    }
                    if (status == IPStatus.Success)
                    {
                        break;
                    }
                    // The sleep follows every failed attempt, the last one included, so that one
                    // adds a full interval before the status is returned.
                    System.Threading.Thread.Sleep(interval);
                }
            }
            return status;
        }
    }
}
