/*
 * Immutable MessagePack record that pairs a byte payload with a name, a title and a Guid.
 */
using System;
using MessagePack;

[MessagePackObject()]
public sealed class PersistedRecord : RecordBase
{
    private readonly byte[] payload;
    private readonly string name;
    private readonly string title;
    private readonly Guid id;
    public PersistedRecord(byte[] payload, string name, string title, Guid id)
    {
        this.payload = payload;
        this.name = name;
        this.title = title;
        this.id = id;
    }

    /// <summary>
    /// The integer keys fix the serialized field positions; renumbering them changes how stored
    /// data is read.
    /// </summary>
    [Key(0)]
    public byte[] Payload => payload;

    [Key(1)]
    public string Name => name;

    [Key(2)]
    public string Title => title;

    [Key(3)]
    public Guid Id => id;
}
