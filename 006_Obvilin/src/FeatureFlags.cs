/// <summary>
/// Switches for features that are rolled out in steps. <see cref="ListSigningKeysEnabled"/> turns on the
/// list-signing-key table of the console's local settings store (AppDataStore); the others switch
/// the service's distributed and shared blocks, its read-only mode and the signal on new blocks.
/// </summary>
internal static class FeatureFlags
{
    internal static bool ListSigningKeysEnabled() => true;

    public static readonly bool DistributedBlocks = true;

    public static readonly bool SharedBlocks = true;

    public static readonly bool IsReadOnly = false;

    public static readonly bool SignalOnNewBlocks = true;
}
