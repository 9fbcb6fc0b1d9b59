/*
 * Lists current TCP connections by reading the native IPv4 table and then the IPv6 table, wrapping
 * each row in TcpConnectionInfo.
 */
using System.Collections.Generic;
using System.Linq;

public static class TcpConnectionLister
{
    public static IReadOnlyList<TcpConnectionInfo> GetTcpConnections()
    {
        IEnumerable<TcpConnectionInfo> ipv4 =
            Enumerable.Select(NetworkNative.GetTcpTable(),
                (row) => new TcpConnectionInfo(row));

        IEnumerable<TcpConnectionInfo> ipv6 =
            Enumerable.Select(NetworkNative.GetTcp6Table(),
                (row) => new TcpConnectionInfo(row));

        // ToArray runs both Select projections at once, so the result is fixed at call time with
        // IPv4 entries before IPv6 ones.
        return Enumerable.ToArray(Enumerable.Concat(ipv4, ipv6));
    }
}
