using System;
using System.Collections.Generic;
using MessagePack;

/// <summary>
/// Key indices fix the serialized layout; reordering or renumbering them breaks compatibility with
/// existing peers.
/// </summary>
[MessagePackObject]
public sealed class ChangeBatch
{
    public ChangeBatch( ChangeSnapshot<NodeRecord> Changes, IReadOnlyList<Guid> ChangedIds )
    {
        _Changes = Changes;
        _ChangedIds = ChangedIds;
    }

    readonly ChangeSnapshot<NodeRecord> _Changes;
    readonly IReadOnlyList<Guid> _ChangedIds;

    [Key(0)]
    public ChangeSnapshot<NodeRecord> Changes
    { get { return _Changes; } }

    [Key(1)]
    public IReadOnlyList<Guid> ChangedIds
    { get { return _ChangedIds; } }
}
