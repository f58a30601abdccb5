/*
 * Lists the machine's TCP connections, each with its owning process id, by calling
 * GetExtendedTcpTable through PInvokeNetwork. GetAllTCPConnections collects IPv4 and then IPv6
 * rows, filters them by state, and wraps each one in a TcpTableRow. The generic GetTCPConnections
 * first asks the API for the buffer size, then allocates unmanaged memory, fills it, reads the
 * entry count by reflection, and copies each row struct out. The buffer is freed before the rows
 * are returned.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;

namespace BrasaTec.Common.Network
{
  using static PInvokeNetwork;

  public static class TcpTable
  {
    public const int AF_INET = 2;
    public const int AF_INET6 = 23;

    /// <summary>
    /// A null or empty states list keeps every row. If states holds only Listen, connections in any
    /// other state are dropped.
    /// </summary>
    public static List<TcpTableRow> GetAllTCPConnections(bool ipv4 = true, bool ipv6 = true, List<MibTcpState> states = null)
    {
      var retVal = new List<TcpTableRow>();
      if (ipv4)
      {
        var ip4Connections = GetAllTCPv4Connections();
        var toadd = (states?.Count > 0)
          ? ip4Connections.Where(x => states.Contains(x.State)).ToList()
          : ip4Connections;
        retVal.AddRange(toadd.Select(tcpRowOwnerPid => new TcpTableRow(tcpRowOwnerPid)));
      }

      if (ipv6)
      {
        var ip6Connections = GetAllTCPv6Connections();
        var toadd = (states?.Count > 0)
          ? ip6Connections.Where(x => states.Contains(x.State)).ToList()
          : ip6Connections;
        retVal.AddRange(toadd.Select(tcp6RowOwnerPid => new TcpTableRow(tcp6RowOwnerPid)));
      }

      return retVal;
    }

    public static List<MibTcpRowOwnerPid> GetAllTCPv4Connections()
    {
      return GetTCPConnections<MibTcpRowOwnerPid, MibTcpTableOwnerPid>(AF_INET);
    }

    public static List<MibTcp6RowOwnerPid> GetAllTCPv6Connections()
    {
      return GetTCPConnections<MibTcp6RowOwnerPid, MibTcpTableOwnerPid>(AF_INET6);
    }

    internal static List<ITcpRowOwnerPid> GetTCPConnections<ITcpRowOwnerPid, ITcpTableOwnerPid>(int ipVersion)
    {
      ITcpRowOwnerPid[] tableRows;

      var buffSize = 0;
      var tableOwnerPidType = typeof(ITcpTableOwnerPid);
      // The table type must declare a public field named dwNumEntries. If the field is missing,
      // the method returns an empty list, and a field that is not a uint makes the cast below
      // throw.
      var dwNumEntriesFieldInfo = tableOwnerPidType.GetField("dwNumEntries");

      // how much memory do we need?
      GetExtendedTcpTable(System.IntPtr.Zero, ref buffSize, true, ipVersion, MibTcpTableClass.TcpTableOwnerPidAll, 0);
      var tcpTablePtr = Marshal.AllocHGlobal(buffSize);
      try
      {
        // Any nonzero return from the filling call gives an empty list, and the finally block
        // still frees the buffer.
        if (GetExtendedTcpTable(tcpTablePtr, ref buffSize, true, ipVersion, MibTcpTableClass.TcpTableOwnerPidAll, 0) != 0)
          return new List<ITcpRowOwnerPid>();

        var tcpRecordCount = Marshal.PtrToStructure(tcpTablePtr, tableOwnerPidType);

        if (tcpRecordCount == null || dwNumEntriesFieldInfo == null)
          return new List<ITcpRowOwnerPid>();

        var table = (ITcpTableOwnerPid)tcpRecordCount;

        var rowStructSize = Marshal.SizeOf(typeof(ITcpRowOwnerPid));

        var fieldValue = dwNumEntriesFieldInfo.GetValue(table);

        if (fieldValue == null)
          return new List<ITcpRowOwnerPid>();

        var numberOfEntries = (uint)fieldValue;

        tableRows = new ITcpRowOwnerPid[numberOfEntries];

        // get the first Tcp row record
        var rowPtr = (System.IntPtr)((long)tcpTablePtr + 4);
        for (var i = 0; i < (long)numberOfEntries; i++)
        {
          var tcpRow = Marshal.PtrToStructure(rowPtr, typeof(ITcpRowOwnerPid));
          if (tcpRow == null)
            return new List<ITcpRowOwnerPid>();

          var tcpRowo = (ITcpRowOwnerPid)tcpRow;
          tableRows[i] = tcpRowo;
          // Each step advances by the marshalled size of one row, so row i is read at the buffer
          // start plus 4 plus i times rowStructSize. With 24-byte rows, row 2 sits at offset 52.
          rowPtr = (System.IntPtr)((long)rowPtr + rowStructSize);
        }
      }
      finally
      {
        // Free the memory
        Marshal.FreeHGlobal(tcpTablePtr);
      }

      if (tableRows == null || tableRows.Length == 0)
        return new List<ITcpRowOwnerPid>();
      return tableRows.ToList();
    }
  }
}
