// Plain stand-ins for the Windows calls on the service's path (event log, powrprof suspend/resume registration,
// iphlpapi TCP tables), in the global namespace where the callers name them. Written from the callers in 005.
using System;
using System.Diagnostics;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;

/// <summary>Stand-in for the product's Windows event log writer: writes the entry to standard error.</summary>
public static class EventLogWriter
{
    public static void WriteEventLog(string message, EventLogEntryType type, int eventId)
    {
        Console.Error.WriteLine($"[event log] {type} {eventId}: {message}");
    }
}

/// <summary>Stand-in for powrprof.dll's suspend/resume registration: registration is refused (non-zero), so no resume checks are scheduled.</summary>
public static class NativeMethods
{
    public delegate int DeviceNotifyCallback(IntPtr context, int type, IntPtr setting);

    [StructLayout(LayoutKind.Sequential)]
    public struct DeviceNotifySubscribeParameters
    {
        public DeviceNotifyCallback Callback;
        public IntPtr Context;
    }

    public static uint PowerRegisterSuspendResumeNotification(uint flags, ref DeviceNotifySubscribeParameters recipient, ref IntPtr registrationHandle) => 50u; // ERROR_NOT_SUPPORTED
}

/// <summary>Stand-in for iphlpapi's TCP tables: the active TCP connections as .NET lists them.</summary>
public static class NetworkNative
{
    public struct TcpRow
    {
        public IPEndPoint LocalEndPoint;
        public IPEndPoint RemoteEndPoint;
        public TcpState State;
    }

    public struct Tcp6Row
    {
        public IPEndPoint LocalEndPoint;
        public IPEndPoint RemoteEndPoint;
        public TcpState State;
    }

    public static TcpRow[] GetTcpTable() => Array.ConvertAll(Array.FindAll(IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpConnections(), c => c.LocalEndPoint.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork), c => new TcpRow { LocalEndPoint = c.LocalEndPoint, RemoteEndPoint = c.RemoteEndPoint, State = c.State });

    public static Tcp6Row[] GetTcp6Table() => Array.ConvertAll(Array.FindAll(IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpConnections(), c => c.LocalEndPoint.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6), c => new Tcp6Row { LocalEndPoint = c.LocalEndPoint, RemoteEndPoint = c.RemoteEndPoint, State = c.State });
}
