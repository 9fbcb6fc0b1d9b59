/*
 * MessagePack condition node that combines a list of child condition components under a
 * CombineKind header.
 */
using MessagePack;
using System.Collections.Generic;
using Obvilin.Service.Shared;

[MessagePackObject]
public sealed class ProofChain : ConditionComponentMsgPack
{
    public ProofChain(CombineKind header, IReadOnlyList<ConditionComponentMsgPack> items)
    {
        Header = header;
        Items = items;
    }

    [Key(0)]
    public CombineKind Header { get; }

    [Key(1)]
    public IReadOnlyList<ConditionComponentMsgPack> Items { get; }
}
