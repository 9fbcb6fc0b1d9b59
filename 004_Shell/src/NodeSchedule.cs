using System;
using MessagePack;

/// <summary>
/// Node schedule envelope; nine fixed keys, all numbers must stay stable.
/// </summary>
[MessagePackObject(false)]
public sealed class NodeSchedule : EnvelopeBase
{
    private readonly Guid nodeId;
    private readonly NodeState state;
    /// <summary>
    /// Null means no end time was recorded.
    /// </summary>
    private readonly DateTime? endedAt;
    private readonly DateTime createdAt;
    private readonly DateTime updatedAt;
    private readonly Guid parentId;
    /// <summary>
    /// Opaque bytes kept by reference, not copied.
    /// </summary>
    private readonly byte[] payload;
    private readonly DateTime expiresAt;
    /// <summary>
    /// Assigned from the last constructor argument; argument order differs from key order only by
    /// naming, each maps one-to-one.
    /// </summary>
    private readonly Guid ownerId;

    public NodeSchedule(Guid a, NodeState b, DateTime? c, DateTime e, DateTime f, Guid g, byte[] i, DateTime k, Guid m)
    {
        nodeId = a;
        state = b;
        endedAt = c;
        createdAt = e;
        updatedAt = f;
        parentId = g;
        payload = i;
        expiresAt = k;
        ownerId = m;
    }

    /// <summary>
    /// Key indexes follow constructor order, zero through eight, so a new field must take key 9
    /// rather than shift others.
    /// </summary>
    [Key(0)]
    public Guid NodeID
    {
        get
        {
            return nodeId;
        }
    }

    [Key(1)]
    public NodeState State
    {
        get
        {
            return state;
        }
    }

    [Key(2)]
    public DateTime? EndedAt
    {
        get
        {
            return endedAt;
        }
    }

    [Key(3)]
    public DateTime CreatedAt
    {
        get
        {
            return createdAt;
        }
    }

    [Key(4)]
    public DateTime UpdatedAt
    {
        get
        {
            return updatedAt;
        }
    }

    [Key(5)]
    public Guid ParentID
    {
        get
        {
            return parentId;
        }
    }

    [Key(6)]
    public byte[] Payload
    {
        get
        {
            return payload;
        }
    }

    [Key(7)]
    public DateTime ExpiresAt
    {
        get
        {
            return expiresAt;
        }
    }

    [Key(8)]
    public Guid OwnerID
    {
        get
        {
            return ownerId;
        }
    }
}
