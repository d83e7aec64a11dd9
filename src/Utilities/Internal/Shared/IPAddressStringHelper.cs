using System;
using System.Globalization;
using System.Linq;

namespace Utilities.Internal.Shared
{
    /// <summary>
    /// Contains IP Addresses helpers.
    /// </summary>
    internal static class IPAddressStringHelper
    {
        /// <summary>
        /// Gets the address bytes of the specified IPv4 address string.
        /// </summary>
        /// <param name="address">The IP address string from which the address bytes will be extracted.</param>
        /// <param name="bytes">The address is placed in here. Array must be exactly 4 bytes long.</param>
        /// <returns>True if we managed to parse the IP address, False otherwise</returns>
        public static bool TryGetIPv4AddressBytes(string address, byte[] bytes)
        {
            if (bytes == null)
            {
                throw new ArgumentNullException("bytes");
            }

            if (bytes.Length != 4)
            {
                throw new ArgumentException("Byte array must be exactly 4 bytes long", "bytes");
            }

            if (string.IsNullOrWhiteSpace(address))
            {
                return false;
            }
            else
            {
                string[] addrParts = address.Split(new[] { '.' }); // split-up the octets of the string form an IP address

                if (addrParts.Length != 4)
                {
                    return false; // we didn't get the correct number of octets
                }
                else
                {
                    for (int idx = 0; idx < 4; ++idx)
                    {
                        if (!byte.TryParse(addrParts[idx], out bytes[3 - idx]))
                        {
                            return false;
                        }
                    }

                    return true;
                }
            }
        }

        /// <summary>
        /// Gets the address shorts of the specified IPv6 address string.
        /// </summary>
        /// <param name="address">The IP address string from which the address bytes will be extracted.</param>
        /// <param name="shorts">The address is placed in here. Array must be exactly 8 short long.</param>
        /// <returns>True if we managed to parse the IP address, False otherwise</returns>
        public static bool TryGetIPv6AddressBytes(string address, ushort[] shorts)
        {
            if (shorts == null)
            {
                throw new ArgumentNullException("shorts");
            }

            if (shorts.Length != 8)
            {
                throw new ArgumentException("Short array must be exactly 8 short long", "shorts");
            }

            if (string.IsNullOrWhiteSpace(address))
            {
                return false;
            }
            else
            {
                // Brackets are stripped so "[::1]" parses like "::1". A zone suffix such as "%4"
                // is not stripped and makes the parse fail.
                address = address.TrimStart('[').TrimEnd(']');

                // IPv6 is hexadecimal
                // 8 groups of hexadecimal
                // each group is 16bits. Can omit leading 0s but not trailing ones
                // "::" indicates any number of 0's
                // Only one "::" in an address
                int numberOfColons = address.Count(x => x == ':');
                int multipleColons = 0;
                // Overlapping pairs are counted, so ":::" counts as two and is rejected below.
                for (int count = 0; count < address.Length - 1; count++)
                {
                    if (address[count] == ':' && address[count + 1] == ':')
                    {
                        multipleColons++;
                    }
                }

                if (multipleColons > 1 || numberOfColons > 7)
                {
                    return false;
                }

                // Did it contain ::
                if (numberOfColons < 7)
                {
                    // The "::" is widened so the string holds exactly seven colons. For "fe80::1",
                    // which has two colons, five are missing, and "::" becomes seven colons,
                    // giving "fe80::::::1". This splits into 8 parts, with the empty parts parsed
                    // as 0.
                    int missing = 7 - numberOfColons;
                    string pattern = "::";
                    string replacement = new string(':', missing + 2);
                    address = address.Replace(pattern, replacement);
                }

                string[] addrParts = address.Split(new[] { ':' }); // split-up the octets of the string form an IP address

                if (addrParts.Length != 8)
                {
                    return false; // we didn't get the correct number of octets
                }
                else
                {
                    for (int idx = 0; idx < 8; ++idx)
                    {
                        if (string.IsNullOrEmpty(addrParts[idx]))
                        {
                            addrParts[idx] = "0";
                        }

                        // Groups are stored reversed, so shorts[7] holds the first group. A group
                        // longer than four hex digits overflows and fails the parse.
                        if (!ushort.TryParse(addrParts[idx], NumberStyles.AllowHexSpecifier, null, out shorts[7 - idx]))
                        {
                            return false;
                        }
                    }

                    return true;
                }
            }
        }

        public static bool IsUnicastAddress(string address)
        {
            return IsIPv4UnicastAddress(address) || IsIPv6UnicastAddress(address);
        }

        public static bool IsIPv4UnicastAddress(string address)
        {
            bool isUnicast = false;
            byte[] bytes = new byte[4];

            if (TryGetIPv4AddressBytes(address, bytes))
            {
                // Not expecting this as the first octet, we are expecting a 1-223 range
                if (bytes[3] == 0)
                {
                    return isUnicast;
                }
                else
                {
                    // Limited broadcast address 255.255.255.255
                    if (bytes[0] == 255 && bytes[1] == 255 && bytes[2] == 255 && bytes[3] == 255)
                    {
                        return isUnicast;
                    }

                    // If the top four bits are 1110
                    if ((bytes[3] & 0xf0) == 0xe0)
                    {
                        return isUnicast;
                    }

                    // If the top four bits are 1111
                    // This is supposed to be reserved for future use, but I guess we are not going to support that
                    if ((bytes[3] & 0xf0) == 0xf0)
                    {
                        return isUnicast;
                    }

                    isUnicast = true;
                }
            }

            return isUnicast;
        }

        public static bool IsIPv6UnicastAddress(string address)
        {
            // IPv6 Unicast addresses : http://www.microsoft.com/en-us/download/details.aspx?id=19552
            bool isUnicast = false;
            ushort[] shorts = new ushort[8];

            // After a successful parse, shorts[7] is the first group and shorts[0] is the last.
            if (TryGetIPv6AddressBytes(address, shorts))
            {
                // If the first seven groups are zero and the last is 0 or 1, this is the unspecified (::) or loopback (::1) address.
                if (((shorts[0] == 0x0000 || shorts[0] == 0x0001) && (shorts[1] == 0x0000 && shorts[2] == 0x0000 && shorts[3] == 0x0000 && shorts[4] == 0x0000 && shorts[5] == 0x0000 && shorts[6] == 0x0000) && shorts[7] == 0x0000))
                {
                    return isUnicast;
                }

                // If it is 11111111 (FFxx) then this is a multicast address.
                if ((shorts[7] & 0xFF00) == 0xFF00)
                {
                    return isUnicast;
                }

                isUnicast = true;
            }

            return isUnicast;
        }

        /// <summary>
        /// Convenience method to handle unkown IP address types.
        /// </summary>
        /// <param name="address">The address to validate as being a multicast address</param>
        /// <returns>True if multicast, false otherwise</returns>
        public static bool IsMulticastAddress(string address)
        {
            byte[] ipv4bytes = new byte[4];
            ushort[] ipv6shorts = new ushort[8];

            // IPv4 is tried first; a string with no dots falls through to the IPv6 parser.
            if (TryGetIPv4AddressBytes(address, ipv4bytes))
            {
                return IsIPv4MulticastAddress(ipv4bytes);
            }
            else if (TryGetIPv6AddressBytes(address, ipv6shorts))
            {
                return IsIPv6MulticastAddress(ipv6shorts);
            }

            return false;
        }

        public static bool IsIPv4MulticastAddress(byte[] address)
        {
            if (address == null)
            {
                throw new ArgumentNullException("address");
            }

            if (address.Length != 4)
            {
                throw new ArgumentException("Byte array must be exactly 4 bytes long", "address");
            }

            // 224 - 239 are multicast addersses
            if (address[3] < 224 || address[3] > 239)
            {
                return false;
            }

            return true;
        }

        public static bool IsIPv6MulticastAddress(ushort[] address)
        {
            if (address == null)
            {
                throw new ArgumentNullException("address");
            }

            if (address.Length != 8)
            {
                throw new ArgumentException("Short array must be exactly 8 short long", "address");
            }

            // Check if its FF(multicast address)
            if (address[7] >> 8 == 0xFF)
            {
                return true;
            }

            return false;
        }

        public static bool IsIPv4MulticastAddress(string address)
        {
            byte[] bytes = new byte[4];

            if (TryGetIPv4AddressBytes(address, bytes))
            {
                return IsIPv4MulticastAddress(bytes);
            }

            return false;
        }

        public static bool IsIPv6MulticastAddress(string address)
        {
            ushort[] shorts = new ushort[8];

            if (TryGetIPv6AddressBytes(address, shorts))
            {
                return IsIPv6MulticastAddress(shorts);
            }

            return false;
        }

        public static bool IsIPv6LinkLocalAddress(string address)
        {
            // A null address throws, and one shorter than three characters returns false.
            // The compare is case-sensitive, so "FE80::1" returns false.
            address = address.TrimStart('[').TrimEnd(']');

            // All addresses starting with fe8, fe9, fea, feb are link local addresses
            if (address.Length >= 3 && (address.Substring(0, 3) == "fe8" || address.Substring(0, 3) == "fe9" || address.Substring(0, 3) == "fea" || address.Substring(0, 3) == "feb"))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Takes in a space separated IP address string and returns the IPv4 addresses
        /// </summary>
        /// <param name="nameServers">The input IP addresses</param>
        /// <returns>Returns the IPv4 addresses if any</returns>
        public static string FilterIpv4DnsServers(string nameServers)
        {
            string result = string.Empty;
            // Repeated spaces give empty entries, which fail the unicast check and are dropped.
            // Output entries are joined by single spaces.
            string[] dns = nameServers.Split(' ');

            foreach (string ns in dns)
            {
                if (IsIPv4UnicastAddress(ns))
                {
                    result = result + ns + " ";
                }
            }

            return result.TrimEnd();
        }

        /// <summary>
        /// Takes in a space separated IP address string and returns the IPv6 addresses
        /// </summary>
        /// <param name="nameServers">The input IP addresses</param>
        /// <returns>Returns the IPv6 addresses if any</returns>
        public static string FilterIpv6DnsServers(string nameServers)
        {
            string result = string.Empty;
            string[] dns = nameServers.Split(' ');

            foreach (string ns in dns)
            {
                // Only the unicast check is applied, so link-local addresses such as "fe80::1" are
                // kept.
                if (IsIPv6UnicastAddress(ns))
                {
                    result = result + ns + " ";
                }
            }

            return result.TrimEnd();
        }
    }
}
