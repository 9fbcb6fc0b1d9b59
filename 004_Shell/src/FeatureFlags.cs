/// <summary>
/// Switches for features that are rolled out in steps. <see cref="jyx"/> turns on the
/// list-signing-key table of the local settings store (AppDataStore), whose accessors the
/// console uses.
/// </summary>
internal static class FeatureFlags
{
    internal static bool jyx() => true;
}
