// Stand-in for Actipro's theme types (not the maker's code), written from the callers in this repo.
namespace ActiproSoftware.Windows.Themes
{
    /// <summary>The Windows setting for apps: light or dark.</summary>
    public enum SystemApplicationMode
    {
        Light,
        Dark,
    }
}
