/*
 * Event data for a connection: mode, IP address, port and timestamp, each read and written through
 * a paired method; the empty constructor leaves all four at their defaults until a setter runs.
 */
using System;
using System.Net;

[Level(1)]
[ByteTag(0)]
public sealed class ConnectionEventArgs : EventArgs
{
    ConnectionMode mode;

    IPAddress address;

    /// <summary>
    /// Range 0 to 65535; SetPort stores any value without checking it.
    /// </summary>
    ushort port;

    DateTime timestamp;


    public ConnectionEventArgs()
    {

    }


    public ConnectionMode GetMode()
    {
        return this.mode;
    }

    public void SetMode(ConnectionMode mode)
    {
		this.mode = mode;
    }

    public IPAddress GetAddress()
    {
        return this.address;
    }

    public void SetAddress(IPAddress address)
    {
		this.address = address;
    }

    public ushort GetPort()
    {
        return this.port;
    }

    public void SetPort(ushort port)
    {
		this.port = port;
    }

    public DateTime GetTimestamp()
    {
        return this.timestamp;
    }

    public void SetTimestamp(DateTime timestamp)
    {
		this.timestamp = timestamp;
    }
}
