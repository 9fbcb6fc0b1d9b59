using MessagePack;
using System.Collections.Generic;

[MessagePackObject]
public sealed class ProofChain : Message
{
    public ProofChain(CombineKind header, IReadOnlyList<Message> items)
    {
        Header = header;
        Items = items;
    }

    [Key(0)]
    public CombineKind Header { get; }

    [Key(1)]
    public IReadOnlyList<Message> Items { get; }
}
