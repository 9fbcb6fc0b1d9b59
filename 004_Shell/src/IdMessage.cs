/*
 * MessagePack record carrying one Guid, serialized under integer key 0.
 */
using MessagePack;
using System;

[MessagePackObject(false)]
public sealed class IdMessage : RecordBase
{
    public IdMessage(Guid id)
    {
        this.Id = id;
    }

    [Key(0)]
    public Guid Id { get; }
}
