/// <summary>
/// How a window's chrome is set up.
/// </summary>
public enum ChromeMode
{
    Default,
    Continuous,
}
