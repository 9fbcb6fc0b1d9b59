/*
 * Read-only MessagePack message derived from MessageBase2 with four fields assigned in
 * constructor-argument order: an AccountId (key 0), a Guid (key 1), a NoteRef (key 2) and a string
 * (key 3). The key numbers fix each value's position in the serialized array.
 */
using System;
using MessagePack;

#nullable enable

[MessagePackObject]
public sealed class TaggedRecord : MessageBase2
{
    private readonly AccountId header;

    private readonly Guid id;

    private readonly NoteRef kind;

    private readonly string label;

    public TaggedRecord(AccountId appRoutePolicy, Guid appId, NoteRef appPolicyMode, string requestId)
    {
        header = appRoutePolicy;
        id = appId;
        kind = appPolicyMode;
        label = requestId;
    }

    [MessagePack.KeyAttribute(0)]
    public AccountId Header => header;

    [MessagePack.KeyAttribute(1)]
    public Guid Id => id;

    [MessagePack.KeyAttribute(2)]
    public NoteRef Kind => kind;

    [MessagePack.KeyAttribute(3)]
    public string Label => label;
}
