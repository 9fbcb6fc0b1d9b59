using MessagePack;

/// <summary>
/// The state of a block list at one point of a change.
/// </summary>
[MessagePackObject]
public sealed class ChangeEventArgs
{
    public ChangeEventArgs(bool isEnabled)
    {
        IsEnabled = isEnabled;
    }

    [Key(0)]
    public bool IsEnabled { get; }
}
