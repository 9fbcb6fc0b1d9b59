using System.Net;
using System.Net.NetworkInformation;

/// <summary>
/// One row of the machine's TCP table: both ends and the connection state.
/// </summary>
public sealed class TcpConnectionInfo
{
    public TcpConnectionInfo(NetworkNative.TcpRow row)
    {
        LocalEndPoint = row.LocalEndPoint;
        RemoteEndPoint = row.RemoteEndPoint;
        State = row.State;
    }

    public TcpConnectionInfo(NetworkNative.Tcp6Row row)
    {
        LocalEndPoint = row.LocalEndPoint;
        RemoteEndPoint = row.RemoteEndPoint;
        State = row.State;
    }

    public IPEndPoint LocalEndPoint { get; }

    public IPEndPoint RemoteEndPoint { get; }

    public TcpState State { get; }
}
