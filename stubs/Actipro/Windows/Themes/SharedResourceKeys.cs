// Stand-in for Actipro's resource keys (not the maker's code), written from the callers in this repo.
// The resources behind these keys are in Themes/Generic.xaml.
using System.Windows;

namespace ActiproSoftware.Windows.Themes
{
    public static class SharedResourceKeys
    {
        /// <summary>Style for a Menu.</summary>
        public static ComponentResourceKey MenuStyleKey { get; } = new ComponentResourceKey(typeof(SharedResourceKeys), nameof(MenuStyleKey));

        /// <summary>Style for a MenuItem that serves as a non-clickable heading inside a menu.</summary>
        public static ComponentResourceKey MenuHeadingStyleKey { get; } = new ComponentResourceKey(typeof(SharedResourceKeys), nameof(MenuHeadingStyleKey));
    }
}
