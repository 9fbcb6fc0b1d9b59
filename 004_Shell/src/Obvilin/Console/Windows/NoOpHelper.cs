namespace Obvilin.Console.Windows;

/// <summary>
/// Has no members; it carries no state and no behavior.
/// </summary>
public sealed class NoOpHelper
{
}
