/*
 * Resolves an IP to its hardware address through native calls: SendARP for IPv4, and
 * ResolveIpNetEntry2 for IPv6 unicast addresses. Each call runs on a thread-pool task that is
 * raced against a TaskCompletionSource, which a cancellation callback completes with -1. A nonzero
 * result, including that -1, or a cancelled task makes the public method return twelve zeros. On
 * success it formats the six bytes the helper wrote into the caller's buffer.
 */
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

using Utilities.Internal.Shared;

namespace SV2Client
{
    static class UnitPhysicalAddressWindows
    {
        /// <summary>
        /// Shared by both helpers. TrySetResult makes a second completion, such as the one in each
        /// finally block, a harmless no-op.
        /// </summary>
        private static readonly Action<Object> CancellationAction = (obj) => (obj as TaskCompletionSource<int>).TrySetResult(-1);

        /// <summary>
        /// Resolves the MAC address of the given IP address through ARP (IPv4) or the neighbour table (IPv6).
        /// </summary>
        /// <param name="ip"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        public static async Task<string> GetMACAddressAsync(string ip, CancellationToken token)
        {
            // Filled in place by the helpers; macAddrLen goes by value, so any length change they
            // make never reaches this method.
            byte[] macAddr = new byte[6];
            uint macAddrLen = (uint)macAddr.Length;

            try
            {
                if (IPAddressStringHelper.IsIPv6UnicastAddress(ip) == true)
                {
                    if (await ResolveIPv6Address(IPAddress.Parse(ip), macAddr, macAddrLen, token).ConfigureAwait(false) != 0)
                    {
                        return "000000000000";
                    }
                }
                else
                {
                    // BitConverter.ToInt32 reinterprets the four address bytes in their stored
                    // order, so the integer keeps the in-memory layout of the address.
                    if (await SendARPAsync(BitConverter.ToInt32(IPAddress.Parse(ip).GetAddressBytes(), 0), 0, macAddr, macAddrLen, token).ConfigureAwait(false) != 0)
                    {
                        return "000000000000";
                    }
                }
            }
            catch (TaskCanceledException)
            {
                // Task.Run given an already-cancelled token yields a cancelled task, and Unwrap
                // surfaces that as TaskCanceledException.
                return "000000000000";
            }

            // PhysicalAddress.ToString gives upper-case hex without separators, e.g.
            // "001A2B3C4D5E", the same shape as the Linux result.
            return new PhysicalAddress(macAddr).ToString();
        }


        private static async Task<int> SendARPAsync(int destIp, int srcIP, byte[] macAddr, uint physicalAddrLen, CancellationToken token)
        {
            var tcs = new TaskCompletionSource<int>();
            // The token only stops the task from starting; once the native call begins, it cannot
            // be interrupted.
            var operationTask = Task.Run(() => { return NativeMethods.SendARP(destIp, srcIP, macAddr, ref physicalAddrLen); }, token);
            using (CancellationTokenRegistration reg = token.Register(CancellationAction, tcs, false))
            {
                try
                {
                    // WhenAny picks whichever task finishes first. If cancellation wins, -1 is
                    // returned while the native call keeps running in the background.
                    return await Task.WhenAny(operationTask, tcs.Task).Unwrap().ConfigureAwait(false);
                }
                finally
                {
                    // Completes the source on every exit so it never stays pending.
                    CancellationAction(tcs);
                }
            }
        }

        private static async Task<int> ResolveIPv6Address(IPAddress destIp, byte[] macAddr, uint physicalAddrLen, CancellationToken token)
        {
            NativeMethods.MIB_IPNET_ROW2 row2 = new NativeMethods.MIB_IPNET_ROW2();
            // The native row carries fixed-size arrays: 32 bytes for the hardware address and 16
            // for the IPv6 address.
            row2.PhysicalAddress = new byte[32];
            row2.Address.Ipv6.Addr.Byte = new byte[16];
            row2.Address.Ipv6.Family = (UInt16)AddressFamily.InterNetworkV6;
            row2.Address.Ipv6.Flowinfo = 0;
            row2.Address.Ipv6.Port = 0;
            // Carries the scope id parsed from the address text, e.g. a "%12" suffix.
            // Convert.ToUInt32 throws OverflowException if the value does not fit.
            row2.Address.Ipv6.Scopeid = Convert.ToUInt32(destIp.ScopeId);
            row2.InterfaceIndex = 0;
            row2.State = NativeMethods.NL_NEIGHBOR_STATE.NlnsReachable;
            byte[] ipv6AddressBytes = destIp.GetAddressBytes();

            Buffer.BlockCopy(ipv6AddressBytes, 0, row2.Address.Ipv6.Addr.Byte, 0, ipv6AddressBytes.Length);

            var tcs = new TaskCompletionSource<int>();
            var operationTask = Task.Run(() =>
            {
                
                int result = NativeMethods.ResolveIpNetEntry2(ref row2, IntPtr.Zero);
                if (result == 0)
                {
                    // Only the first six bytes of the 32-byte buffer are copied out.
                    physicalAddrLen = 6;
                    Buffer.BlockCopy(row2.PhysicalAddress, 0, macAddr, 0, (int)physicalAddrLen);
                }
                return result;
            }, token);
            using (CancellationTokenRegistration reg = token.Register(CancellationAction, tcs, false))
            {
                try
                {
                    return await Task.WhenAny(operationTask, tcs.Task).Unwrap().ConfigureAwait(false);
                }
                finally
                {
                    CancellationAction(tcs);
                }
            }
        }
    }
}
