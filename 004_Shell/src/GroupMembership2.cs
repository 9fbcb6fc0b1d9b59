/*
 * Immutable MessagePack record linking a group to its parent and member IDs, serialized in the key
 * order group, parent, members.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using MessagePack;

[MessagePackObject(false)]
public sealed class GroupMembership2
{
    private readonly Guid groupId;
    private readonly Guid parentId;
    /// <summary>
    /// The list passed to the constructor is stored as given, so later changes the caller makes to
    /// it show through MemberIDs.
    /// </summary>
    private readonly IReadOnlyList<Guid> memberIds;

    public GroupMembership2(Guid groupId, Guid parentId, IReadOnlyList<Guid> memberIds)
    {
        this.groupId = groupId;
        this.parentId = parentId;
        this.memberIds = memberIds;
    }

    [MessagePack.Key((byte)0)]
    public Guid GroupID
    {
        get
        {
            return this.groupId;
        }
    }

    [MessagePack.Key((byte)1)]
    public Guid ParentID
    {
        get
        {
            return this.parentId;
        }
    }

    [MessagePack.Key((byte)2)]
    public IReadOnlyList<Guid> MemberIDs
    {
        get
        {
            return this.memberIds;
        }
    }
}
