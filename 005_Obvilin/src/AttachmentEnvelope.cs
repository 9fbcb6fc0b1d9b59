/*
 * MessagePack data object carrying a flag, a payload, a title, a list of byte chunks, an owner id
 * and a priority level, all set once in the constructor.
 */
using System;
using System.Collections.Generic;
using MessagePack;

[MessagePackObject]
public sealed class AttachmentEnvelope : MessageBase2
{
    public AttachmentEnvelope(bool isEnabled, byte[] payload, string title, IReadOnlyList<byte[]> chunks, Guid ownerId, PriorityLevel level)
    {
        this.IsEnabled = isEnabled;
        this.Payload = payload;
        this.Title = title;
        this.Chunks = chunks;
        this.OwnerId = ownerId;
        this.Level = level;
    }

    /// <summary>
    /// The key numbers fix each property's position in the serialized form, so renumbering one
    /// changes how existing data reads.
    /// </summary>
    [Key(0)]
    public bool IsEnabled { get; }

    [Key(1)]
    public byte[] Payload { get; }

    [Key(2)]
    public string Title { get; }

    [Key(3)]
    public IReadOnlyList<byte[]> Chunks { get; }

    [Key(4)]
    public Guid OwnerId { get; }

    [Key(5)]
    public PriorityLevel Level { get; }
}
