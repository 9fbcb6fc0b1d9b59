/// <summary>
/// Holds a static boolean flag that is loaded from the settings store.
/// </summary>
internal static class FlagStore
{
    /// <summary>
    /// The flag is false until LoadFlag runs.
    /// </summary>
    private static bool value = false;

    /// <summary>Sets the value of the static variable</summary>
    public static void LoadFlag(Obvilin.Client.Core.SettingsLive args)
    {
        // Only a snapshot is taken; later changes to the settings store are not reflected until
        // LoadFlag is called again.
        value = args.RemoteStatusEnabled;
    }

    /// <summary>Returns the value of the static variable</summary>
    public static bool GetFlag()
    {
        return value;
    }
}
