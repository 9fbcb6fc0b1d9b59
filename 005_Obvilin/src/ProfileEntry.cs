/*
 * MessagePack data object for a profile record whose id is fixed at construction, while the name,
 * alias, note and blob can be changed afterwards.
 */
using System;
using MessagePack;

[MessagePackObject]
public sealed class ProfileEntry : MessageBase
{
    public ProfileEntry(Guid recordId, string name, string alias, string note, byte[] blob)
    {
        this.RecordId = recordId;
        this.Name = name;
        this.Alias = alias;
        this.Note = note;
        this.Blob = blob;
    }

    /// <summary>
    /// Keys 0 through 4 set each member's position in the serialized form.
    /// </summary>
    [Key(0)]
    public Guid RecordId { get; }

    [Key(1)]
    public string Name { get; set; }

    [Key(2)]
    public string Alias { get; set; }

    [Key(3)]
    public string Note { get; set; }

    [Key(4)]
    public byte[] Blob { get; set; }
}
