/*
 * MessagePack message bundling a list of snapshot items, a list of snapshot links and a boolean
 * flag under keys 0, 1 and 2. The lists are stored by reference and may be null. Nothing here
 * checks that the links refer to items in the same bundle.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using MessagePack;

[MessagePackObject(false)]
public sealed class SnapshotBundle : MessageBase2
{
    private readonly IReadOnlyList<SnapshotItem> items;
    private readonly IReadOnlyList<SnapshotLink> links;
    private readonly bool flag;

    public SnapshotBundle(IReadOnlyList<SnapshotItem> items, IReadOnlyList<SnapshotLink> links, bool flag)
    {
        this.items = items;
        this.links = links;
        this.flag = flag;
    }

    [MessagePack.Key((byte)0)]
    public IReadOnlyList<SnapshotItem> Items
    {
        get
        {
            return this.items;
        }
    }

    [MessagePack.Key((byte)1)]
    public IReadOnlyList<SnapshotLink> Links
    {
        get
        {
            return this.links;
        }
    }

    [MessagePack.Key((byte)2)]
    public bool Flag
    {
        get
        {
            return this.flag;
        }
    }
}
