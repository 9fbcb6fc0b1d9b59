using System.Collections.Generic;

/// <summary>
/// What a tool's listing reported: its version and the listed entries by key.
/// </summary>
internal sealed class ProbeResult
{
    private readonly string version;
    private readonly IReadOnlyDictionary<string, string> entries;

    public ProbeResult(string version, IReadOnlyDictionary<string, string> entries)
    {
        this.version = version;
        this.entries = entries;
    }

    public string GetVersion() => version;

    public IReadOnlyDictionary<string, string> GetEntries() => entries;
}
