/// <summary>
/// The colour mode of the application.
/// </summary>
public enum ThemeMode
{
    Light,
    Dark,
    /// <summary>The stored name of the light mode.</summary>
    Bright = Light,
}
