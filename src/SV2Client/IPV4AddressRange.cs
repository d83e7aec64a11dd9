using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;

namespace SV2Client
{
	/// <summary>
	/// Represents an IPAddress range
	/// </summary>
	public class IPV4AddressRange : IEnumerable<UnitUri>
	{
		/// <summary>
		/// Get the number of usable host IP Address within the host range
		/// </summary>
		public int UsableAddressCount { get; private set; }
		/// <summary>
		/// Get or set the first address of this range.
		/// </summary>
		public IPV4Address FirstAddress
		{
			// Returns a copy, so callers cannot change the range's bounds through the returned
			// object.
			get { return new IPV4Address(firstAddress.IntegerValue); }
			set
			{
				if(value == null)
					throw new ArgumentNullException("FirstAddress");

				// Setting the same value does nothing and leaves UsableAddressCount as it is.
				if(this.firstAddress.IntegerValue != value.IntegerValue)
				{
					if((uint)value.IntegerValue > (uint)this.lastAddress.IntegerValue)
						throw new ArgumentException("Address is greater than LastAddress", "FirstAddress");

					this.firstAddress = new IPV4Address(value.IntegerValue);
					UsableAddressCount = ComputeTotalUsableAddresses();
				}
			}
		}
		/// <summary>
		/// Get or set the last address of this range.
		/// </summary>
		public IPV4Address LastAddress
		{
			get { return new IPV4Address(lastAddress.IntegerValue); }
			set
			{
				if(value == null)
					throw new ArgumentNullException("LastAddress");

				if(this.lastAddress.IntegerValue != value.IntegerValue)
				{
					if((uint)value.IntegerValue < (uint)this.firstAddress.IntegerValue)
						throw new ArgumentException("Address is less than LastAddress", "FirstAddress");

					this.lastAddress = new IPV4Address(value.IntegerValue);
					UsableAddressCount = ComputeTotalUsableAddresses();
				}
			}
		}
		/// <summary>
		/// Gets the host mask value of this range.
		/// </summary>
		public int HostMask { get; private set; }

		/// <summary>
		/// Initializes a new instance of the IPV4AddressRange class using the specified range and host mask.
		/// </summary>
		/// <param name="firstAddress">The first address of the range.</param>
		/// <param name="lastAddress">The last address of the range.</param>
		/// <param name="hostMask">The host mask value.</param>
		public IPV4AddressRange(IPV4Address firstAddress, IPV4Address lastAddress, int hostMask)
		{
			if(firstAddress == null)
				throw new ArgumentNullException("firstAddress");
			if(lastAddress == null)
				throw new ArgumentNullException("lastAddress");

			// The bounds are swapped when needed so that firstAddress is never above lastAddress;
			// equal bounds give the same result either way.
			if((uint)firstAddress.IntegerValue < (uint)lastAddress.IntegerValue)
			{
				this.firstAddress = new IPV4Address(firstAddress.IntegerValue);
				this.lastAddress = new IPV4Address(lastAddress.IntegerValue);
			}
			else
			{
				this.firstAddress = new IPV4Address(lastAddress.IntegerValue);
				this.lastAddress = new IPV4Address(firstAddress.IntegerValue);
			}
			HostMask = hostMask;
			UsableAddressCount = ComputeTotalUsableAddresses();
			// The text is built once from the constructor's values and is not rebuilt when
			// FirstAddress or LastAddress changes. The suffix is 32 minus the host bit count, so 8
			// host bits give "/24".
			asString = this.firstAddress.ToString() + '-' + LastAddress.ToString() + '/' + (32 - IPV4Address.GetHostMaskBitCount(hostMask)).ToString();
		}

		/// <summary>
		/// Converts the specified string representation of a IPV4AddressRange to its IPV4AddressRange equivalent.
		/// </summary>
		/// <param name="s">String containing the range in the form first-last/maskbits.</param>
		/// <param name="range">When the method returns, contains the parsed value; default is null</param>
		/// <returns>true if s was converted successfully, false otherwise.</returns>
		public static bool TryParse(string s, out IPV4AddressRange range)
		{
			range = null;
			if(string.IsNullOrWhiteSpace(s))
				return false;

			// Needs exactly three parts with the dash before the slash, in the form
			// "first-last/bits"; "a/b-c" is rejected.
			string[] parts = s.Split(new char[] { '-', '/' });
			if(parts.Length != 3)
				return false;
			int dashIndex = s.IndexOf('-');
			int slashIndex = s.IndexOf('/');
			if(dashIndex == -1 || slashIndex == -1 || dashIndex >= slashIndex)
				return false;

			IPV4Address firstAddress, lastAddress;
			int subnetMaskBits = 0;
			if(IPV4Address.TryParse(parts[0], out firstAddress) == false)
				return false;
			if(IPV4Address.TryParse(parts[1], out lastAddress) == false)
				return false;
			if(int.TryParse(parts[2], out subnetMaskBits) == false)
				return false;

			// The prefix length is turned into a host mask, which is the form the constructor
			// takes.
			int hostMask = IPV4Address.CreateHostMask(subnetMaskBits);
			range = new IPV4AddressRange(firstAddress, lastAddress, hostMask);
			return true;
		}
		/// <summary>
		/// Determines whether the specified address is included into this range.
		/// </summary>
		/// <param name="address">The address to look for.</param>
		/// <returns>true if the range contains the specified address; otherwise, false.</returns>
		public bool Contains(IPV4Address address)
		{
			if(address == null)
				throw new ArgumentNullException("address");

			// Both ends are included, and the values are compared as unsigned to match the bound
			// checks.
			return (uint)address.IntegerValue >= (uint)FirstAddress.IntegerValue && (uint)address.IntegerValue <= (uint)LastAddress.IntegerValue;
		}

		/// <summary>
		/// Returns an enumerator that iterates through host in this IPv4 range.
		/// </summary>
		public IEnumerator<UnitUri> GetEnumerator()
		{
			// Each call returns a new enumerator, so separate loops over the same range do not
			// affect each other.
			return new UriRangeEnumerator(FirstAddress.IntegerValue, LastAddress.IntegerValue, HostMask);
		}
		/// <summary>
		/// Determines whether the specified Object is equal to this instance.
		/// </summary>
		/// <param name="obj">The System.Object to compare with this instance.</param>
		/// <returns>true if obj is a IPV4AddressRange and all of its properties are equal to this instance; otherwise, false.</returns>
		public override bool Equals(object obj)
		{
			IPV4AddressRange other = obj as IPV4AddressRange;
			if(other == null)
				return false;

			return this.FirstAddress == other.FirstAddress && this.LastAddress == other.LastAddress && this.HostMask == other.HostMask;
		}
		/// <summary>
		/// Returns a hash value for this instance.
		/// </summary>
		/// <returns>A hash value.</returns>
		public override int GetHashCode()
		{
			int firstHash = this.FirstAddress.GetHashCode();
			// Rotating between terms makes ranges with swapped first and last values hash
			// differently.
			firstHash = ((firstHash << 2) | (firstHash >> 30)) + this.LastAddress.GetHashCode();
			firstHash = ((firstHash << 2) | (firstHash >> 30)) + this.HostMask.GetHashCode();
			return firstHash;
		}
		/// <summary>
		/// Returns the string representing this instance.
		/// </summary>
		/// <returns>The string representing this instance.</returns>
		public override string ToString()
		{
			return asString;
		}

		#region IEnumerable
		IEnumerator IEnumerable.GetEnumerator()
		{
			return new UriRangeEnumerator(FirstAddress.IntegerValue, LastAddress.IntegerValue, HostMask);
		}
		#endregion

		#region private area

		private readonly string asString;
		private IPV4Address firstAddress;
		private IPV4Address lastAddress;

		private class UriRangeEnumerator : IEnumerator<UnitUri>
		{
			public UriRangeEnumerator(int firstAddress, int lastAddress, int hostMask)
			{
				this.firstAddress = firstAddress;
				this.lastAddress = lastAddress;
				this.hostMask = hostMask;
				// -1 marks an enumerator that has not started, so the first MoveNext begins at
				// firstAddress.
				currentAddress = -1;

				Current = null;
			}

			public UnitUri Current { get; private set; }

			object IEnumerator.Current { get => Current; }

			public bool MoveNext()
			{
				int localCurrent = currentAddress;

				if(localCurrent == -1)
					localCurrent = firstAddress;
				else
					localCurrent++;

				// Stops past the last address or at int.MaxValue, so the increment below cannot
				// overflow.
				if(localCurrent > lastAddress || localCurrent == int.MaxValue)
				{
					Current = null;
					return false;
				}

				// skip network and broadcast addresses
				if((localCurrent & hostMask) == 0)
					localCurrent++;
				else if((localCurrent & hostMask) == hostMask)
					localCurrent += 2;

				// Checked again because skipping a network or broadcast address may step past the
				// end.
				if(localCurrent > lastAddress || localCurrent == int.MaxValue)
				{
					Current = null;
					return false;
				}

				currentAddress = localCurrent;
				Current = new UnitUri("http://" + IPV4Address.ToStringAddress(currentAddress));
				return true;
			}

			public void Reset()
			{
				currentAddress = -1;
				Current = null;
			}

			public void Dispose()
			{

			}

			private readonly int firstAddress;
			private readonly int lastAddress;
			private readonly int hostMask;
			private int currentAddress;
		}

		private int ComputeTotalUsableAddresses()
		{
			int hostMaskBits = IPV4Address.GetHostMaskBitCount(HostMask);
			int networkAddress = (this.FirstAddress.IntegerValue & ~HostMask);
			int broadcastAddress = (this.LastAddress.IntegerValue & ~HostMask);
			int usableStart = (networkAddress >> hostMaskBits);
			int usableEnd = (broadcastAddress >> hostMaskBits);
			int usableCount = (usableEnd - usableStart + 1);
			int invalidAddressesCount = (usableCount * 2);
			// If the range starts after its subnet's network address, that address lies outside
			// the range and is not subtracted.
			if(this.FirstAddress.IntegerValue != networkAddress)
				invalidAddressesCount--;
			// Likewise, the broadcast address is subtracted only when the range ends exactly on
			// it.
			if(this.LastAddress.IntegerValue != (broadcastAddress | this.HostMask))
				invalidAddressesCount--;
			int totalUsableAddresses = (this.LastAddress.IntegerValue - this.FirstAddress.IntegerValue + 1) - invalidAddressesCount;
			return totalUsableAddresses;
		}

		#endregion
	}
}
