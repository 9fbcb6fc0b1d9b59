/*
 * Immutable MessagePack message that wraps a list of block entries as its single key-0 field; the
 * list reference is stored as passed.
 */
using System.Collections.Generic;

#nullable enable
[MessagePack.MessagePackObjectAttribute(false)]
public sealed class BlockListRecord : MessageBase2
{
    // Fields
    private readonly IReadOnlyList<BlockEntry> m_blocks;

    // Constructors
    public BlockListRecord(IReadOnlyList<BlockEntry> blocks)
    {
        m_blocks = blocks;
    }

    [MessagePack.KeyAttribute(0)]
    public IReadOnlyList<BlockEntry> Blocks => m_blocks;
}
