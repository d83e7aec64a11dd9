/*
 * Provides IPv4 helpers for finding this machine's own address, comparing addresses numerically,
 * deriving network and broadcast addresses, checking subnet membership and probing reachability by
 * ping. LocalIP scans interfaces once and caches its pick in a static field. The comparison and
 * masking methods share the IsValidIPv4Address gate, so null or non-IPv4 input yields false, null
 * or zero instead of an exception. IsInSameSubnet relies on GetSubnetMask, which only finds masks
 * for addresses bound to a local interface.
 */
using System;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices;
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Linq;
using Utilities.Internal.Shared;

namespace AppShared
{
    public static class IPAddressHelper
    {
        /// <summary>
        /// Cached result of LocalIP; once non-null it is returned on every later read without
        /// rescanning, so address changes after the first successful read are not picked up.
        /// </summary>
        static IPAddress localIP = null;

        public static IPAddress LocalIP
        {
            get
            {
                // Scans up interfaces in enumeration order: the first IPv4 or non-link-local IPv6
                // address wins at once, while an IPv6 link-local address is only kept as a
                // fallback and replaced by any later candidate.
                if (localIP == null)
                {
                    foreach (NetworkInterface n in NetworkInterface.GetAllNetworkInterfaces())
                    {
                        if (n.OperationalStatus == OperationalStatus.Up)
                        {
                            foreach (UnicastIPAddressInformation ipInfo in n.GetIPProperties().UnicastAddresses)
                            {
                                // The || short-circuits so DuplicateAddressDetectionState is never
                                // read on Linux, where every address is a candidate; elsewhere
                                // only Preferred addresses count.
                                if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux) || ipInfo.DuplicateAddressDetectionState == DuplicateAddressDetectionState.Preferred) //try to find our current local address
                                {
                                    if (!IPAddress.IsLoopback(ipInfo.Address)) //ignore loopback addresses
                                    {
                                        if (ipInfo.Address.AddressFamily == AddressFamily.InterNetworkV6)
                                        {
                                            // Strips the zone index suffix before the string-based
                                            // link-local test, e.g. "fe80::1%12" becomes
                                            // "fe80::1".
                                            var v6Addr = Regex.Replace(ipInfo.Address.ToString(), @"\%.*", string.Empty);
                                            if (!IPAddressStringHelper.IsIPv6LinkLocalAddress(v6Addr)) //want to ignore IPv6 link local addresses (fe80::)
                                            {
                                                localIP = ipInfo.Address;
                                                return localIP;
                                            }
                                            else
                                                localIP = ipInfo.Address; //temp address - will use if find a better one for AddressFamily.InterNetworkV4

                                        }
                                        else
                                        {
                                            localIP = ipInfo.Address; //return AddressFamily.InterNetworkV4 as first best bet
                                            return localIP;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // Null when no interface offers a candidate, in which case the scan reruns on the
                // next read; if only a link-local IPv6 address was seen, that fallback is returned
                // and cached.
                return localIP;
            }
        }

        public static bool IsGreaterOrEqual(this IPAddress address1, IPAddress address2)
        {
            if (!IsValidIPv4Address(address1, nameof(address1)) || !IsValidIPv4Address(address2, nameof(address2)))
            {
                return false;
            }

            return IPAddressToValue(address1) >= IPAddressToValue(address2);
        }

        public static bool IsLowerOrEqual(this IPAddress address1, IPAddress address2)
        {
            if (!IsValidIPv4Address(address1, nameof(address1)) || !IsValidIPv4Address(address2, nameof(address2)))
            {
                return false;
            }
            return IPAddressToValue(address1) <= IPAddressToValue(address2);
        }

        /// <summary>
        /// IPAddress extension to convert to array of bytes and then to uint
        /// </summary>
        /// <param name="address"></param>
        /// <returns></returns>
        public static uint IPAddressToValue(this IPAddress address)
        {
            if (!IsValidIPv4Address(address, nameof(address)))
            {
                return UInt32.MinValue;
            }
            return BitConverter.ToUInt32(address.GetAddressBytes().Reverse().ToArray(), 0);
        }

        /// <summary>
        /// Returns array of bytes that represent a broadcast address of current subnet
        /// </summary>
        /// <param name="address"></param>
        /// <param name="subnetMask"></param>
        /// <returns></returns>
        public static IPAddress GetBroadcastAddress(this IPAddress address, IPAddress subnetMask)
        {
            if (!IsValidIPv4Address(address, nameof(address)) || !IsValidIPv4Address(subnetMask, nameof(subnetMask)))
            {
                return null;
            }

            var ipAdressBytes = address.GetAddressBytes();
            var subnetMaskBytes = subnetMask.GetAddressBytes();

            if (ipAdressBytes.Length != subnetMaskBytes.Length)
            {
                return null;
            }

            var broadcastAddress = new byte[ipAdressBytes.Length];
            for (var i = 0; i < broadcastAddress.Length; i++)
            {
                broadcastAddress[i] = (byte)(ipAdressBytes[i] | (subnetMaskBytes[i] ^ 255));
            }
            return new IPAddress(broadcastAddress);
        }

        /// <summary>
        /// Returns network number, based on IP address and Subnet mask
        /// </summary>
        /// <param name="address"></param>
        /// <param name="subnetMask"></param>
        /// <returns>IPAddress</returns>
        public static IPAddress GetNetworkAddress(this IPAddress address, IPAddress subnetMask)
        {
            if((!IsValidIPv4Address(address, nameof(address)) || !IsValidIPv4Address(subnetMask, nameof(subnetMask))))
            {
                return null;
            }

            var ipAdressBytes = address.GetAddressBytes();
            var subnetMaskBytes = subnetMask.GetAddressBytes();

            if (ipAdressBytes.Length != subnetMaskBytes.Length)
            {
                return null;
            }

            var broadcastAddress = new byte[ipAdressBytes.Length];
            for (var i = 0; i < broadcastAddress.Length; i++)
            {
                broadcastAddress[i] = (byte)(ipAdressBytes[i] & (subnetMaskBytes[i]));
            }
            return new IPAddress(broadcastAddress);
        }

        public static bool IsInSameSubnet(this IPAddress address1, IPAddress address2)
        {
            if (!IsValidIPv4Address(address1, nameof(address1)) || !IsValidIPv4Address(address2, nameof(address2)))
            {
                return false;
            }

            var ip1Bytes = address1.GetAddressBytes();
            var ip2Bytes = address2.GetAddressBytes();
            // The mask comes from address2 alone, looked up among local interfaces, so address2
            // must be an IPv4 address bound to this machine or the result is false.
            if (GetSubnetMask(address2) != null)
            {
                var subnetMask = GetSubnetMask(address2).GetAddressBytes();
                if (ip1Bytes.Length != ip2Bytes.Length)
                {
                    return false;
                }

                for (int i = 0; i < ip1Bytes.Length; i++)
                {
                    if ((ip1Bytes[i] & subnetMask[i]) != (ip2Bytes[i] & subnetMask[i]))
                    {
                        return false;
                    }
                }
            }
            else
                return false;

            return true;
        }

        public static bool IsIPv4Address(this IPAddress address)
        {
            return address != null && address.AddressFamily == AddressFamily.InterNetwork;
        }

        /// <summary>
        /// Returns subnet mask based on local network interface of local machine, null otherwise
        /// </summary>
        /// <param name="localInterface"></param>
        /// <returns>IPAddress - net mask address or subnet mask</returns>
        public static IPAddress GetSubnetMask(this IPAddress localInterface)
        {
            // Returns the mask of the first IPv4 unicast entry equal to localInterface across all
            // interfaces, whether up or down; localInterface must be non-null since Equals is
            // called on it.
            foreach (NetworkInterface n in NetworkInterface.GetAllNetworkInterfaces())
            {
                foreach (UnicastIPAddressInformation ipInfo in n.GetIPProperties().UnicastAddresses)
                {
                    if (ipInfo.Address.AddressFamily == AddressFamily.InterNetwork && localInterface.Equals(ipInfo.Address))
                    {
                        return ipInfo.IPv4Mask;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Detects if entered string is a IP address
        /// </summary>
        /// <param name="address"></param>
        /// <returns>bool</returns>
        public static bool IsDecentIPv4Address(string address)
        {
            if (string.IsNullOrEmpty(address))
            {
                return false;
            }
            bool isDecent = true;
            string[] byteArray = address.Split(new char[] { '.' });
            if (byteArray.Length != 4)
                isDecent = false;
            else
            {
                int[] byteArrayValues = new int[4];
                for (int i = 0; i < 4; i++)
                {
                    if (!int.TryParse(byteArray[i], out byteArrayValues[i]))
                    {
                        isDecent = false;
                        break;
                    }
                    if ((byteArrayValues[i] > 255) || (byteArrayValues[i] < 0))
                    {
                        isDecent = false;
                        break;
                    }
                }
                if (isDecent)
                {
                    isDecent = (byteArrayValues[0] > 0);
                }
            }

            return isDecent;
        }

        public static bool IsIPAddressInUse(string address)
        {
            bool isInUse = false;
            // Only strings passing IsDecentIPv4Address are pinged, so host names and malformed
            // input return false without any network traffic.
            if (IsDecentIPv4Address(address))
            {
                try
                {
                    using (Ping ping = new Ping())
                    {
                        // Send blocks the calling thread until a reply arrives or the 10000 ms
                        // timeout passes; any exception is swallowed and leaves the result false.
                        PingReply pingreply = ping.Send(address, 10000); //can take up to 10 seconds
                        if (pingreply.Status == IPStatus.Success)
                        {
                            isInUse = true;
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
            return isInUse;
        }

        public static bool IsIPAddressInUse(IPAddress address)
        {
            bool isInUse = false;
            // No validation here: null or any address family goes straight to Ping, and any
            // exception it throws is caught, so the result is simply false.
            try
            {
                using (Ping ping = new Ping())
                {
                    PingReply pingreply = ping.Send(address, 10000); //can take up to 10 seconds
                    if (pingreply.Status == IPStatus.Success)
                    {
                        isInUse = true;
                    }
                }
            }
            catch (Exception)
            {
            }

            return isInUse;
        }

        /// <summary>
        /// True only for a non-null InterNetwork address, so IPv6 is rejected by every method that
        /// uses this check.
        /// </summary>
        private static bool IsValidIPv4Address(IPAddress address, string addressName)
        {
            if (address == null)
            {
                return false;
            }
            if (address.AddressFamily != AddressFamily.InterNetwork)
            {
                return false;
            }

            return true;
        }
    }
}
