#nullable enable
using System.Collections.Generic;
using MessagePack;

/// <summary>
/// The releases the backend offers this node as upgrades.
/// </summary>
[MessagePackObject]
public sealed class AccountOverview
{
    public AccountOverview(IReadOnlyList<AccountEntry> entries)
    {
        Entries = entries;
    }

    [Key(0)]
    public IReadOnlyList<AccountEntry> Entries { get; }
}

/// <summary>
/// One release on offer: its id (the option's name), channel and group (variant), its version and
/// the version it installs, the platform, architecture and operating-system versions it runs on,
/// and where to download it with the hash that verifies the download.
/// </summary>
[MessagePackObject]
public sealed class AccountEntry
{
    public AccountEntry(string name, string channel, string groupName, string version, string targetVersion, string platform, string architecture, string minOSVersion, string maxOSVersion, string? downloadUrl, string? sha256)
    {
        Name = name;
        Channel = channel;
        GroupName = groupName;
        Version = version;
        TargetVersion = targetVersion;
        Platform = platform;
        Architecture = architecture;
        MinOSVersion = minOSVersion;
        MaxOSVersion = maxOSVersion;
        DownloadUrl = downloadUrl;
        Sha256 = sha256;
    }

    [Key(0)]
    public string Name { get; }

    [Key(1)]
    public string Channel { get; }

    [Key(2)]
    public string GroupName { get; }

    [Key(3)]
    public string Version { get; }

    [Key(4)]
    public string TargetVersion { get; }

    [Key(5)]
    public string Platform { get; }

    [Key(6)]
    public string Architecture { get; }

    [Key(7)]
    public string MinOSVersion { get; }

    [Key(8)]
    public string MaxOSVersion { get; }

    [Key(9)]
    public string? DownloadUrl { get; }

    [Key(10)]
    public string? Sha256 { get; }
}

/// <summary>
/// How far a release download has come: bytes received, total bytes when known, and the share done.
/// </summary>
internal sealed class DownloadProgressSnapshot
{
    private readonly int bytesReceived;
    private readonly int? totalBytes;
    private readonly double? state;

    public DownloadProgressSnapshot(int bytesReceived, int? totalBytes, double? state)
    {
        this.bytesReceived = bytesReceived;
        this.totalBytes = totalBytes;
        this.state = state;
    }

    public int GetBytesReceived() => bytesReceived;

    public int? GetTotalBytes() => totalBytes;

    public double? GetState() => state;
}
