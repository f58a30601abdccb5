using System.Net;

namespace BrasaTec.Common.Network
{
  using static PInvokeNetwork;

  /// <summary>
  ///   A class to hold TCP information
  /// </summary>
  public class TcpTableRow
  {
    /// <summary>
    ///   This is the local IP address for the server
    /// </summary>
    public IPAddress LocalAddress;

    /// <summary>
    ///   This is the local port to the server
    /// </summary>
    public ushort LocalPort;

    /// <summary>
    ///   This is the remote IP address client
    /// </summary>
    public IPAddress RemoteAddress;

    /// <summary>
    ///   This is the remote port to the client
    /// </summary>
    public ushort RemotePort;

    /// <summary>
    ///   This is the current state of the TCP connection
    /// </summary>
    public MibTcpState State;

    /// <summary>
    /// Copies an IPv4 row; the uint owner pid is cast to int, so values above int.MaxValue would
    /// turn negative.
    /// </summary>
    public TcpTableRow(MibTcpRowOwnerPid row)
    {
      IPv6 = false;

      LocalAddress = row.LocalAddress;
      LocalPort = row.LocalPort;
      RemoteAddress = row.RemoteAddress;
      RemotePort = row.RemotePort;
      State = row.State;
      OwningPid = (int)row.OwningPid;
    }

    /// <summary>
    /// Same as the IPv4 constructor, but marks the row as IPv6 so callers can tell the two address
    /// families apart.
    /// </summary>
    public TcpTableRow(MibTcp6RowOwnerPid row)
    {
      IPv6 = true;

      LocalAddress = row.LocalAddress;
      LocalPort = row.LocalPort;
      RemoteAddress = row.RemoteAddress;
      RemotePort = row.RemotePort;
      State = row.State;
      OwningPid = (int)row.OwningPid;
    }

    /// <summary>
    ///   This is the PID (Process Identifier) of the server application
    /// </summary>
    public int OwningPid;

    /// <summary>
    ///   Indicates whether the information in this row is for an IPv4 or IPv6 connection
    /// </summary>
    public readonly bool IPv6;
  }
}
