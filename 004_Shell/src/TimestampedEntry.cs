using System;
using MessagePack;

/// <summary>
/// With MessagePackObject(false), members need Key attributes; these indices are the serialized
/// layout.
/// </summary>
[MessagePackObject(false)]
public sealed class TimestampedEntry
{
    /// <summary>
    /// Initializes a new instance of the <see cref="TimestampedEntry"/> class.
    /// </summary>
    /// <param name="text">The text of the entry.</param>
    /// <param name="timestamp">The time of the entry.</param>
    public TimestampedEntry(string text, DateTime timestamp)
    {
        this.Text = text;
        this.Timestamp = timestamp;
    }

    [Key(0)]
    public string Text { get; }

    [Key(1)]
    public DateTime Timestamp { get; }
}
