/*
 * Carries a read-only list of longs under MessagePack key 0; UnionBase registers it under union
 * tag 5, so it serialises where a UnionBase is expected.
 */
#nullable enable
using System.Collections.Generic;
using MessagePack;

[MessagePack.MessagePackObjectAttribute(false)]
public sealed class LongListPayload : global::UnionBase
{
    private readonly global::System.Collections.Generic.IReadOnlyList<long> values;

    public LongListPayload(global::System.Collections.Generic.IReadOnlyList<long> values)
    {
        this.values = values;
    }

    [global::MessagePack.KeyAttribute(0)]
    public global::System.Collections.Generic.IReadOnlyList<long> Values
    {
        get
        {
            return this.values;
        }
    }
}
