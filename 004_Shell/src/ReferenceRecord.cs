/*
 * MessagePack message linking an owning authentication ticket to a target ID and an address
 * string, written as keys 0, 1 and 2. The constructor stores the values without checking them, so
 * a null owner or address goes straight into serialization.
 */
using System;
using System.Collections.Concurrent;
using MessagePack;
using Obvilin.RelayCommunicationCommon;

[MessagePackObject(false)]
public sealed class ReferenceRecord : MessageBase2
{
    private readonly AuthenticationTicket owner;
    private readonly Guid targetId;
    private readonly string address;

    public ReferenceRecord(AuthenticationTicket owner, Guid targetId, string address)
    {
        this.owner = owner;
        this.targetId = targetId;
        this.address = address;
    }

    [MessagePack.Key((byte)0)]
    public AuthenticationTicket Owner
    {
        get
        {
            return this.owner;
        }
    }

    [MessagePack.Key((byte)1)]
    public Guid TargetID
    {
        get
        {
            return this.targetId;
        }
    }

    [MessagePack.Key((byte)2)]
    public string Address
    {
        get
        {
            return this.address;
        }
    }
}
