/*
 * MessagePack data object describing a session by kind, device id, role and a list of tag ids, all
 * read-only after construction.
 */
using System;
using System.Collections.Generic;
using MessagePack;

[MessagePackObject]
public sealed class SessionDescriptor
{
    public SessionDescriptor(DescriptorKind kind, Guid deviceId, UserRole mode, IReadOnlyList<Guid> tags)
    {
        this.Kind = kind;
        this.DeviceId = deviceId;
        this.Mode = mode;
        this.Tags = tags;
    }

    /// <summary>
    /// The keys set the order of members in the serialized form.
    /// </summary>
    [Key(0)]
    public DescriptorKind Kind { get; }

    [Key(1)]
    public Guid DeviceId { get; }

    [Key(2)]
    public UserRole Mode { get; }

    [Key(3)]
    public IReadOnlyList<Guid> Tags { get; }
}
