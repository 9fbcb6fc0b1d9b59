using Obvilin.BlipData.Common;

/// <summary>
/// Information about the name and identifier of a blocking provider that may be chosen by a Obvilin server.
/// </summary>
public sealed class BlockingProviderInfo
{
    private readonly bool isNonBlocking;
    private readonly string description;
    private readonly string readableName;
    private readonly string identifier;

    /// <summary>
    /// Initializes a new <see cref="BlockingProviderInfo"/>.
    /// </summary>
    /// <param name="identifier"></param>
    /// <param name="readableName"></param>
    /// <param name="description"></param>
    public BlockingProviderInfo(string identifier, string readableName, string description)
    {
        this.description = description;
        this.readableName = readableName;
        this.identifier = identifier;
        isNonBlocking = false;
    }

    /// <summary>
    /// Name and description come from the resolver; a missing name falls back to a prefix plus the
    /// identifier, a missing description to an empty string.
    /// </summary>
    public BlockingProviderInfo(AvailableBlockingProvider provider, DetectorNameResolver nameResolver)
    {
        identifier = provider.Identifier;
        readableName = nameResolver.ContainsBlockingProviderName(StringTable.Lookup(-274380560), Identifier) ?? StringTable.Lookup(-274379132) + Identifier;
        description = nameResolver.ContainsBlockingProviderDescription(StringTable.Lookup(-274380560), Identifier) ?? string.Empty;
        // A provider that does not report IsNonBlocking counts as blocking.
        isNonBlocking = provider.IsNonBlocking.GetValueOrDefault();
    }

    /// <summary>
    /// Shared placeholder with an empty identifier; the same instance is always returned.
    /// </summary>
    private static readonly BlockingProviderInfo unspecified = new BlockingProviderInfo(string.Empty, StringTable.Lookup(-274396530), StringTable.Lookup(-274396508));

    public static BlockingProviderInfo GetUnspecified() => unspecified;

    public bool IsNonBlocking() => isNonBlocking;

    /// <summary>
    /// Gets the description of the blocking provider.
    /// </summary>
    public string Description => description;

    /// <summary>
    /// Gets the readable name of the blocking provider.
    /// </summary>
    public string ReadableName => readableName;

    /// <summary>
    /// Gets the unique identifier of the blocking provider.
    /// </summary>
    public string Identifier => identifier;
}
