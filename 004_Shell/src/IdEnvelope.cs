/*
 * Serializable message that carries one optional Guid under key 0.
 */
using System;
using MessagePack;

[MessagePackObject(false)]
public sealed class IdEnvelope : MessageBase2
{
    private readonly Guid? id;

    public IdEnvelope(Guid? id)
    {
        this.id = id;
    }

    [Key(0)]
    public Guid? Id => this.id;
}
