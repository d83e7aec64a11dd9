/*
 * Stores an IPv6 address as eight 16-bit groups, with the first written group at index 7 and the
 * last at index 0, as ToStringAddress and the prefix checks read them. TryParse builds an instance
 * from the array IPAddressStringHelper fills, and ToString writes the groups back as
 * colon-separated hex. The instance checks compare groups against a prefix length or fixed
 * patterns, while the static mask helpers work on a 32-bit int like those of IPV4Address.
 */
using System;
using Utilities.Internal.Shared;

namespace SV2Client
{
	public class IPV6Address
	{
		#region Member declaration
		/// <summary>
		/// This is null after the parameterless constructor; GetHashCode, ToString and the checks
		/// read it and need an instance built from an array.
		/// </summary>
		private  ushort[] address;
		#endregion

		#region Constructor
		public IPV6Address()
		{
		}

		public IPV6Address(ushort[] ushorts)
		{
			if (ushorts.Length != 8)
			{
				throw new ArgumentException("Short array must be exactly 8 short long", "shorts");
			}
			// Copies the array so later changes to the caller's array do not alter this address.
			address = ushorts.Clone() as ushort[];
		}

		#endregion

		#region public Methods
		/// <summary>
		/// Writes each group as lowercase hex without leading zeros or :: shortening. Index 7
		/// holding 0xfe80, index 0 holding 1 and the rest holding 0 give "fe80:0:0:0:0:0:0:1".
		/// </summary>
		public static String ToStringAddress(ushort[] shorts)
		{
			String address = String.Empty;
			if (shorts == null)
			{
				throw new ArgumentNullException("shorts");
			}
			if (shorts.Length != 8)
			{
				throw new ArgumentException("Short array must be exactly 8 short long", "shorts");
			}
			// Groups are joined from index 7 down to index 0 as hexadecimal numbers.
			String[] groups = new String[8];
			for (int i = 0; i < 8; i++)
			{
				groups[i] = shorts[7 - i].ToString("x");
			}
			address = String.Join(":", groups);
			return address;
		}

		/// <summary>
		/// On a false result, address stays null and no instance is built.
		/// </summary>
		public static Boolean TryParse(String s, out IPV6Address address)
		{
			ushort[] bytes;
			address = null;
			bytes = new ushort[8];
			if (IPAddressStringHelper.TryGetIPv6AddressBytes(s, bytes))
			{

				address = new IPV6Address(bytes);
				return true;
			}
			else
			{
				return false;
			}
		}

		public static int CreateHostMask(int maskBitCount)
		{
			int rHostMask = 0;

			for (int i = 0; i < Math.Min(maskBitCount, 32); i++)
			{
				rHostMask = (rHostMask << 1) | 1;
			}
			return rHostMask;
		}

		public static int GetHostMaskBitCount(int hostMask)
		{
			int rHostMaskBitCount = 0;
			for (int i = 0; i < 32; i++)
			{
				if ((hostMask & 0x01) == 0x01)
				{
					rHostMaskBitCount++;
				}
				else
				{
					break;
				}
				hostMask = hostMask >> 1;
			}
			return rHostMaskBitCount;
		}
		/// <summary>
		/// Each step shifts the running value left two bits, ORs in its top bits shifted down 30,
		/// and adds the next group, going from index 0 to index 7.
		/// </summary>
		public override int GetHashCode()
		{
			int rHashCode = 0;

			foreach (ushort s in address)
			{
				rHashCode = (((rHashCode << 2) | (rHashCode >> 30)) + s.GetHashCode());
			}
			return rHashCode;
		}

		public override String ToString()
		{
			return ToStringAddress(address);
		}

		/// <summary>
		/// Compares whole groups from index 7 down, then masks the top bits of the next group. A
		/// prefix of 68 checks indices 7 to 4 fully, then index 3 under mask 0xF000. A null
		/// otherAddress gives true.
		/// </summary>
		public Boolean IsInSameSubnet(IPV6Address otherAddress, UInt32 subnetPrefixLength)
		{
			if (subnetPrefixLength > 128)
			{
				throw new ArgumentException("The subnet prefix length must be an integer between 1 through 128.", "subnetPrefixLength");
			}
			if (otherAddress != null)
			{
				// Number of 16 bits to directly compare
				int lBitSlot = (int)(subnetPrefixLength) / 16;
				int lBitRemainder = (int)(subnetPrefixLength) % 16;
				int i = 7;

				for (; i > (7 - lBitSlot); i--)
				{
					if (address[i] != otherAddress.address[i])
					{
						return false;
					}
				}
				// After the loop, i is the first group not fully compared. With no remainder, as
				// for 128 where i reaches -1, that group is not read.
				if (lBitRemainder != 0)
				{
					UInt32 lSubnetMask = (((UInt32)1 << (lBitRemainder)) - 1) << (16 - lBitRemainder);

					if ((address[i] & lSubnetMask) != (otherAddress.address[i] & lSubnetMask))
					{
						return false;
					}
				}
			}
			return true;
		}

		public Boolean IsAddressReserved(UInt32 subnetPrefixLength)
		{
			Boolean rRetVal = false;

			// Check if the address is the unspecified address,
			// "addresses with an all-0 prefix" https://en.wikipedia.org/wiki/IPv6#Reserved_and_special_addresses
			if ((address[0] == 0) && (address[1] == 0) && (address[2] == 0) && (address[3] == 0) &&
				(address[4] == 0) && (address[5] == 0) && (address[6] == 0) && (address[7] == 0))
			{
				rRetVal = true;
			}

			// Check if the address is a loopback address.
			// https://en.wikipedia.org/wiki/IPv6#Reserved_and_special_addresses
			if ((address[0] == 0x0001) && (address[1] == 0) && (address[2] == 0) && (address[3] == 0) &&
				(address[4] == 0) && (address[5] == 0) && (address[6] == 0) && (address[7] == 0))
			{
				// Index 0 is the last written group, so this pattern is ::1.
				rRetVal = true;
			}

			// Check if the address is a well known multicast address.
			if ((address[7] & 0xff00) == 0xff00)
			{
				// A top byte of ff in the first written group marks the ff00::/8 range.
				rRetVal = true;
			}

			return rRetVal;
		}

		/// <summary>
		/// Keeps the top ten bits of the first written group and compares them with fe80, matching
		/// fe80::/10.
		/// </summary>
		public Boolean IsLinkLocalAddress()
		{
			// Check if the address is a link local address
			// Table is here: https://en.wikipedia.org/wiki/Link-local_address#IPv6
			return (((address[7] & 0xffc0) == 0xfe80));
		}

		#endregion
	}
}
