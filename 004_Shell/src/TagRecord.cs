/*
 * MessagePack record of a Guid id and a tag name, serialized as keys 0 and 1.
 */
using MessagePack;
using System;

[MessagePackObject(false)]
public sealed class TagRecord : EnvelopeBase {
    private readonly Guid id;
    private readonly string tagName;
    public TagRecord(Guid id, string tagName) {
        this.id = id;
        this.tagName = tagName;
    }
    [Key(0)]
    public Guid Id => id;
    [Key(1)]
    public string TagName => tagName;
}
