namespace Obvilin.Shared.Wpf
{
    /// <summary>
    /// Selects one of two flag sizes, small or medium.
    /// </summary>
    public enum FlagSize
    {
        Small16,
        Medium32
    }
}
