using MessagePack;

/// <summary>
/// A MessagePack-serializable message, containing a boolean.
/// </summary>
[MessagePackObject]
public sealed class EnabledHolder : MessageBase2
{
    /// <summary>
    /// Returns a new instance of the <see cref="EnabledHolder"/> class.
    /// </summary>
    /// <param name="value">
    /// True or false.
    /// </param>
    public EnabledHolder(bool value)
    {
        // Key(0) is the position of the flag on the wire. Renumbering it breaks exchange with
        // peers that use the other numbering.
        this.Enabled = value;
    }

    /// <summary>
    /// True or false.
    /// </summary>
    [Key(0)]
    public bool Enabled { get; }
}
