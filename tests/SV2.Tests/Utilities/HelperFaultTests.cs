/*
 * Checks three helpers from Utilities.Internal.Shared: IPv6 unicast classification, and turning
 * ipv6-literal.net host names back into addresses. The third is the key layout built by a private
 * static method, reached through reflection.
 */
using System.Linq;
using System.Reflection;
using Utilities.Internal.Shared;
using Xunit;

namespace SV2.Tests.Utilities
{
    public class HelperFaultTests
    {
        /// <summary>
        /// Link-local and global addresses count as unicast. Unspecified, loopback and multicast
        /// don't.
        /// </summary>
        [Theory]
        [InlineData("::", false)]
        [InlineData("::1", false)]
        [InlineData("ff02::1", false)]
        [InlineData("2001:db8::1", true)]
        [InlineData("fe80::1", true)]
        public void Ipv6UnicastLeavesOutUnspecifiedLoopbackAndMulticast(string address, bool unicast)
        {
            Assert.Equal(unicast, IPAddressStringHelper.IsIPv6UnicastAddress(address));
        }

        /// <summary>
        /// Dashes become colons and "s" introduces the zone index, so "fe80--1s4" yields
        /// "fe80::1%4". A name without the suffix comes back unchanged.
        /// </summary>
        [Theory]
        [InlineData("fe80--210-5ff-fe92-d923.ipv6-literal.net", "fe80::210:5ff:fe92:d923")]
        [InlineData("fe80--1s4.ipv6-literal.net", "fe80::1%4")]
        [InlineData("server", "server")]
        public void Ipv6LiteralHostNamesTurnBackIntoAddresses(string hostName, string expected)
        {
            Assert.Equal(expected, UncPathHelper.ConvertWindowsHostnameToSambaHostName(hostName));
        }

        [Fact]
        public void GroupKeyFromAShortSaltStartsWithTheWholeSalt()
        {
            var create = typeof(ADPasswordReplacement).GetMethod("CreateEncryptionIvAndKey", BindingFlags.NonPublic | BindingFlags.Static);
            var salt = new byte[] { 1, 2, 3, 4 };
            var hash = Enumerable.Range(100, 48).Select(p => (byte)p).ToArray();
            // The two nulls fill the out parameters. Invoke writes their values back into this
            // array.
            var args = new object[] { salt, hash, null, null };

            create.Invoke(null, args);

            var key = (byte[])args[3];
            Assert.Equal(salt, key.Take(4));
            // Key bytes 0–3 must equal the salt, and bytes 8 onward must equal hash bytes 100–107,
            // which makes the key exactly 16 bytes. Bytes 4–7 aren't checked.
            Assert.Equal(hash.Take(8), key.Skip(8));
        }
    }
}
