// Stand-in for Actipro's theme types (not the maker's code), written from the callers in this repo.
namespace ActiproSoftware.Windows.Themes
{
    /// <summary>Names of built-in themes; ToString() gives the name to pass to <see cref="ThemeManager"/>.</summary>
    public enum ThemeName
    {
        Office2010Silver,
    }
}
