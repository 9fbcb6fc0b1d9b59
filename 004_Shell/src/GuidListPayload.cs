/*
 * MessagePack message, derived from MessageBase2, that carries a read-only list of GUIDs under
 * integer key 0; the list reference is kept and returned as passed.
 */
#nullable enable
using System.Collections.Generic;
using MessagePack;

[global::MessagePack.MessagePackObjectAttribute(false)]
public sealed class GuidListPayload : global::MessageBase2
{
    private readonly global::System.Collections.Generic.IReadOnlyList<global::System.Guid> ids;

    public GuidListPayload(global::System.Collections.Generic.IReadOnlyList<global::System.Guid> ids)
    {
        this.ids = ids;
    }

    [global::MessagePack.KeyAttribute(0)]
    public global::System.Collections.Generic.IReadOnlyList<global::System.Guid> Ids
    {
        get
        {
            return this.ids;
        }
    }
}
