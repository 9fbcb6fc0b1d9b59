using MessagePack;

/// <summary>
/// The version an upgrade goes to (union tag 0 of MessageBase3).
/// </summary>
[MessagePackObject]
public sealed class UpgradeTarget : MessageBase3
{
    public UpgradeTarget(string version)
    {
        Version = version;
    }

    [Key(0)]
    public string Version { get; }
}
