/*
 * MessagePack record pairing an IP address string with a timestamp, written as key 0 and key 1.
 */
using MessagePack;
using System;

[MessagePackObject(false)]
public sealed class IpAddressRecord : MessageBase2 {
    private readonly string ipAddress;
    private readonly DateTime timestamp;
    public IpAddressRecord(string ipAddress, DateTime timestamp) {
        this.ipAddress = ipAddress;
        this.timestamp = timestamp;
    }
    [Key(0)]
    public string IPAddress => ipAddress;
    [Key(1)]
    public DateTime Timestamp => timestamp;
}
