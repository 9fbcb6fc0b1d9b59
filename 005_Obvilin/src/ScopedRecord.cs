/*
 * Read-only MessagePack record of five values fixed at construction: two Guids (keys 0 and 1), a
 * ClientRole (key 2), a SessionConfig (key 3) and an int count (key 4). The integer keys set
 * positions in the serialized array, so renumbering them breaks reading of data already written.
 */
using System;
using MessagePack;

[MessagePackObject]
public sealed class ScopedRecord
{
    private readonly Guid id;

    private readonly Guid parentId;

    private readonly ClientRole state;

    private readonly SessionConfig mode;

    private readonly int count;

    public ScopedRecord(Guid id, Guid parentId, ClientRole state, SessionConfig mode, int count)
    {
        this.id = id;
        this.parentId = parentId;
        this.state = state;
        this.mode = mode;
        this.count = count;
    }

    [MessagePack.KeyAttribute(0)]
    public Guid Id => id;

    [MessagePack.KeyAttribute(1)]
    public Guid ParentId => parentId;

    [MessagePack.KeyAttribute(2)]
    public ClientRole State => state;

    [MessagePack.KeyAttribute(3)]
    public SessionConfig Mode => mode;

    [MessagePack.KeyAttribute(4)]
    public int Count => count;
}
