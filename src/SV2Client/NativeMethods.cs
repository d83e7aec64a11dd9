/*
 * Declares P/Invoke entry points in iphlpapi.dll, with the structures they marshal, for finding a
 * peer's physical address from its IP address. SendARP fills a caller-sized byte buffer and its
 * length. ResolveIpNetEntry2 fills an MIB_IPNET_ROW2 in place.
 */
using System;
using System.Runtime.InteropServices;

namespace SV2Client
{
	/// <summary>
	/// The Windows IP helper calls that resolve a unit's physical address (Windows only).
	/// </summary>
	internal static class NativeMethods
	{
		/// <summary>
		/// Returns a Win32 error code, zero on success; physicalAddrLen goes in as the buffer size
		/// and comes back as the number of bytes written.
		/// </summary>
		[DllImport("iphlpapi.dll", ExactSpelling = true)]
		public static extern int SendARP(int destIp, int srcIP, byte[] macAddr, ref uint physicalAddrLen);

		/// <summary>
		/// The row is passed by ref because the call reads its address and writes the physical
		/// address and state back into it.
		/// </summary>
		[DllImport("iphlpapi.dll", ExactSpelling = true)]
		public static extern int ResolveIpNetEntry2(ref MIB_IPNET_ROW2 row, IntPtr sourceAddress);

		public enum NL_NEIGHBOR_STATE
		{
			NlnsUnreachable,
			NlnsIncomplete,
			NlnsProbe,
			NlnsDelay,
			NlnsStale,
			NlnsReachable,
			NlnsPermanent,
			NlnsMaximum
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct IN6_ADDR
		{
			/// <summary>
			/// ByValArray with SizeConst 16 lays the array out inline as 16 bytes, so the managed
			/// array must hold exactly 16.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
			public byte[] Byte;
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct SOCKADDR_IN6
		{
			public ushort Family;
			public ushort Port;
			public uint Flowinfo;
			public IN6_ADDR Addr;
			public uint Scopeid;
		}

		/// <summary>SOCKADDR_INET, through its largest member.</summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct SOCKADDR_INET
		{
			/// <summary>
			/// Only the IPv6 member is declared; as the largest member of the native union it gives
			/// the union its size.
			/// </summary>
			public SOCKADDR_IN6 Ipv6;
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct MIB_IPNET_ROW2
		{
			public SOCKADDR_INET Address;
			public uint InterfaceIndex;
			public ulong InterfaceLuid;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
			public byte[] PhysicalAddress;
			public uint PhysicalAddressLength;
			/// <summary>
			/// Member values follow the native enum's order, so the declared order of
			/// NL_NEIGHBOR_STATE must not change.
			/// </summary>
			public NL_NEIGHBOR_STATE State;
			public byte Flags;
			public uint ReachabilityTime;
		}
	}
}
