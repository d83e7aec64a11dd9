/*
 * Holds an IPv4 address as one 32-bit int with the first octet in the top byte, and converts it to
 * and from dotted-decimal text. Equality and ordering compare that int, while the static mask
 * helpers and the instance subnet, reserved and link-local checks combine it with masks given as
 * ints or as other instances. Ordering compares the signed int, so an address whose first octet is
 * 128 or more sorts below one whose first octet is under 128.
 */
using System;
using Utilities.Internal.Shared;

namespace SV2Client
{
	public class IPV4Address
	{
		#region Member declaration
		private int address;
		#endregion

		#region Constructor
		/// <summary>
		/// Leaves the address at 0, which prints as 0.0.0.0.
		/// </summary>
		public IPV4Address() 
		{
		}

		public IPV4Address(int address)
		{
			this.address = address;
		}

		#endregion

		#region Properties

		public int IntegerValue
		{
			get { return address; }
			set { address = value; }
		}

		//Update the octets in the integer address and leaves the other parts untouched.
		public byte OctetA { get { return (byte)(address >> 24); } set { address = ((address & 0x00FFFFFF) | ((value) << 24)); } }
		/// <summary>
		/// Each octet setter clears only its own byte and ORs the new value into it, so setting
		/// OctetB to 5 on 0x0A000001 gives 0x0A050001.
		/// </summary>
		public byte OctetB { get { return (byte)(address >> 16); } set { address = ((address & ~0x00FF0000) | ((value) << 16)); } }
		public byte OctetC { get { return (byte)(address >> 8); } set { address = ((address & ~0x0000FF00) | ((value) << 8)); } }
		public byte OctetD { get { return (byte)(address); } set { address = ((address & ~0x000000FF) | (value)); } }

		#endregion

		#region public Methods
		/// <summary>
		/// Two nulls or the same instance are equal and one null is not; otherwise Equals compares
		/// type and value.
		/// </summary>
		public static Boolean operator==(IPV4Address left, IPV4Address right)
		{
			if (Object.ReferenceEquals(left, right))
			{
				return true;
			}
			else if (((object)left == null) || ((object)right == null))
			{
				return false;
			}
			else
			{
				return left.Equals(right);
			}
		}
		public static Boolean operator !=(IPV4Address left, IPV4Address right)
		{
			return !(left == right);
		}

		/// <summary>
		/// Null operands become null ints, and a lifted comparison with a null side is false, so
		/// each ordering operator returns false when either side is null.
		/// </summary>
		public static Boolean operator<(IPV4Address left, IPV4Address right)
		{
			int?lLeftInt = left?.address;
			int?lRightInt = right?.address;
			return lLeftInt < lRightInt;
		}

		public static Boolean operator<=(IPV4Address left, IPV4Address right)
		{
			int?lLeftInt = left?.address;
			int?lRightInt = right?.address;
			return lLeftInt <= lRightInt;
		}

		public static Boolean operator>(IPV4Address left, IPV4Address right)
		{
			int?lLeftInt = left?.address;
			int?lRightInt = right?.address;
			return lLeftInt > lRightInt;
		}

		public static Boolean operator>=(IPV4Address left, IPV4Address right)
		{
			int?lLeftInt = left?.address;
			int?lRightInt = right?.address;
			return lLeftInt >= lRightInt;
		}

		public static String ToStringAddress(int address)
		{
			String rAddress = String.Empty;
			for (int i = 3; i >= 0; i--)
			{
				rAddress += ((address >> (i * 8)) & 0xFF).ToString() + ((i != 0) ? "." : String.Empty);
			}
			return rAddress;
		}

		/// <summary>
		/// Builds an instance only when the int overload succeeds; otherwise address is null.
		/// </summary>
		public static Boolean TryParse(String s, out IPV4Address address)
		{
			Boolean rRetVal;
			int lAddress = 0;

			address = null;

			rRetVal = IPV4Address.TryParse(s, out lAddress);

			if(rRetVal)
			{
				address = new IPV4Address(lAddress);
			}
			return rRetVal;
		}

		public static Boolean TryParse(String s, out int address)
		{
			Boolean rRetVal = true;
			String[] lBytes = s?.Split('.');
			address = 0;

			if ((lBytes?.Length == 4))
			{
				for (int i = 0; rRetVal && (i < 4); i++)
				{
					// Check for hexadimal or octal type representations. (0x.. or 0..)
					if (lBytes[i].StartsWith("0") && (lBytes[i].Length > 1))
					{
						// Parts such as "01" or "0x1" are rejected, while a lone "0" passes.
						rRetVal = false;
					}
					else
					{
						byte lAddress;
						if (Byte.TryParse(lBytes[i], out lAddress))
						{
							address = (address << 8) + lAddress;
						}
						else
						{
							rRetVal = false;
						}
					}
				}
			}
			else
			{
				rRetVal = false;
			}

			// Any failure resets address to 0, since earlier parts may already have been shifted
			// in.
			if (!rRetVal)
			{
				address = 0;
			}

			return rRetVal;
		}

		/// <summary>
		/// Sets the lowest maskBitCount bits: 8 gives 0xFF, 0 or a negative count gives 0, and 32
		/// or more gives -1 (all bits set).
		/// </summary>
		public static int CreateHostMask(int maskBitCount)
		{
			int rHostMask = 0;

			for (int i = 0; i < Math.Min(maskBitCount, 32); i++)
			{
				rHostMask = (rHostMask << 1) | 1;
			}
			return rHostMask;
		}

		/// <summary>
		/// Counts consecutive 1 bits from the least significant end and stops at the first 0, so
		/// 0xFF gives 8 and 0x0F0F gives 4.
		/// </summary>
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
		public override Boolean Equals(object obj)
		{
			IPV4Address lOtherAddress = obj as IPV4Address;
			return this.Equals(lOtherAddress);
		}

		public Boolean Equals(IPV4Address other)
		{
			if (Object.ReferenceEquals(other, null))
			{
				return false;
			}

			if (Object.ReferenceEquals(this, other))
			{
				return true;
			}

			// An exact type match is required, so a derived instance never equals a base one with
			// the same value.
			if (this.GetType() != other.GetType())
			{
				return false;
			}
			return (address == other.address);
		}
		public override int GetHashCode()
		{
			return address.GetHashCode();
		}

		public override String ToString()
		{
			return ToStringAddress(address);
		}

		/// <summary>
		/// True when both addresses agree on every bit set in hostMask; a null argument gives
		/// false.
		/// </summary>
		public Boolean IsInSameSubnet(IPV4Address otherAddress, IPV4Address hostMask)
		{
			if ((otherAddress != null) && (hostMask != null))
			{
				return ((address & hostMask.IntegerValue) == (otherAddress.IntegerValue & hostMask.IntegerValue));
			}
			return false;
		}

		//Returns true if the IP is a reserved IP address: http://www.iana.org/assignments/iana-ipv4-special-registry/iana-ipv4-special-registry.xhtml

		public Boolean IsAddressReserved(IPV4Address subnetMask)
		{
			Boolean rRetVal = false;

			//http://stackoverflow.com/questions/508703/subnet-mask-and-ip-address-bitwise-operation

			if (subnetMask != null)
			{
				int networkMask = ~subnetMask.address;
				int networkAddr = this.address & networkMask;

				// True when the host part is all ones, exactly 1, or 0; a null mask gives false.
				if (((networkAddr == networkMask) || (networkAddr == 1)) || (networkAddr == 0))
				{
					rRetVal = true;
				}
			}

			return rRetVal;
		}

		public Boolean IsLinkLocalAddress()
		{
			// Matches 169.254.x.x.
			return ((this.OctetA == 169) && (this.OctetB == 254));
		}
		#endregion
	}
}
