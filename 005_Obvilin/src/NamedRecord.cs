/*
 * MessagePack message derived from MessageBase2 carrying an AccountId (key 0), a Guid (key 1) and
 * a string (key 2). The constructor assigns them in argument order and they stay read-only
 * afterwards.
 */
using System;
using MessagePack;

#nullable enable

[MessagePackObject]
public sealed class NamedRecord : MessageBase2
{
    private readonly AccountId header;

    private readonly Guid id;

    private readonly string name;

    public NamedRecord(AccountId appRoutePolicy, Guid appId, string requestId)
    {
        header = appRoutePolicy;
        id = appId;
        name = requestId;
    }

    [MessagePack.KeyAttribute(0)]
    public AccountId Header => header;

    [MessagePack.KeyAttribute(1)]
    public Guid Id => id;

    [MessagePack.KeyAttribute(2)]
    public string Name => name;
}
