using System.Diagnostics;

/// <summary>
/// Marks a value a switch does not expect; a debug build stops there, a release build goes on.
/// </summary>
internal static class AssertionHelper
{
    public static void Unexpected<T>(T value)
    {
        Debug.Fail("Unexpected value: " + value);
    }
}
