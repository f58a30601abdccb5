/*
 * Declares iphlpapi's GetExtendedTcpTable and the structs used to read the buffer it fills: a row
 * count, then IPv4 or IPv6 rows depending on the address family asked for. The row properties turn
 * the raw fields into IPAddress values and host-order ports.
 */
using System;
using System.Net;
using System.Runtime.InteropServices;

namespace BrasaTec.Common.Network
{
	/// <summary>
	/// iphlpapi's extended TCP table and its rows, in Windows' layout.
	/// </summary>
	public static class PInvokeNetwork
	{
		/// <summary>
		/// pdwSize is the buffer size in and the needed size out; ulAf picks the IPv4 or IPv6 table
		/// and therefore which row struct fits.
		/// </summary>
		[DllImport("iphlpapi.dll", SetLastError = true)]
		public static extern uint GetExtendedTcpTable(IntPtr pTcpTable, ref int pdwSize, bool bOrder, int ulAf, MibTcpTableClass tableClass, int reserved);

		/// <summary>
		/// Members take 0 to 8 in declaration order, which is the numbering the native call
		/// expects, so reordering them changes which table is returned; only the OwnerPid classes
		/// match the row structs here.
		/// </summary>
		public enum MibTcpTableClass
		{
			TcpTableBasicListener,
			TcpTableBasicConnections,
			TcpTableBasicAll,
			TcpTableOwnerPidListener,
			TcpTableOwnerPidConnections,
			TcpTableOwnerPidAll,
			TcpTableOwnerModuleListener,
			TcpTableOwnerModuleConnections,
			TcpTableOwnerModuleAll
		}

		/// <summary>
		/// The values 1 to 12 mirror the native state numbers and are read straight from the row
		/// memory.
		/// </summary>
		public enum MibTcpState
		{
			Closed = 1,
			Listen = 2,
			SynSent = 3,
			SynReceived = 4,
			Established = 5,
			FinWait1 = 6,
			FinWait2 = 7,
			CloseWait = 8,
			Closing = 9,
			LastAck = 10,
			TimeWait = 11,
			DeleteTcb = 12
		}

		/// <summary>
		/// The table header: the row count, followed in memory by the rows.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct MibTcpTableOwnerPid
		{
			/// <summary>
			/// The rows begin directly after this 4-byte count.
			/// </summary>
			public uint dwNumEntries;
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct MibTcpRowOwnerPid
		{
			public MibTcpState State;
			public uint dwLocalAddr;
			public uint dwLocalPort;
			public uint dwRemoteAddr;
			public uint dwRemotePort;
			public uint OwningPid;

			/// <summary>
			/// The dword holds the address bytes in network order, which is the form the IPAddress
			/// long constructor takes.
			/// </summary>
			public IPAddress LocalAddress => new IPAddress(dwLocalAddr);
			/// <summary>
			/// For example, dwLocalPort 0x5000 gives (0x00 &lt;&lt; 8) | 0x50 = 80; bits above the
			/// low 16 are ignored.
			/// </summary>
			public ushort LocalPort => NetworkPort(dwLocalPort);
			public IPAddress RemoteAddress => new IPAddress(dwRemoteAddr);
			public ushort RemotePort => NetworkPort(dwRemotePort);
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct MibTcp6RowOwnerPid
		{
			/// <summary>
			/// The 16 address bytes are marshalled inline, so the IPv6 row layout depends on this
			/// size.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
			public byte[] ucLocalAddr;
			public uint dwLocalScopeId;
			public uint dwLocalPort;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
			public byte[] ucRemoteAddr;
			public uint dwRemoteScopeId;
			public uint dwRemotePort;
			public MibTcpState State;
			public uint OwningPid;

			/// <summary>
			/// Passing the scope id lets link-local addresses keep their interface.
			/// </summary>
			public IPAddress LocalAddress => new IPAddress(ucLocalAddr, dwLocalScopeId);
			public ushort LocalPort => NetworkPort(dwLocalPort);
			public IPAddress RemoteAddress => new IPAddress(ucRemoteAddr, dwRemoteScopeId);
			public ushort RemotePort => NetworkPort(dwRemotePort);
		}

		/// <summary>
		/// The port sits in network byte order in the low 16 bits.
		/// </summary>
		static ushort NetworkPort(uint port) => (ushort)(((port & 0xFF) << 8) | ((port >> 8) & 0xFF));
	}
}
