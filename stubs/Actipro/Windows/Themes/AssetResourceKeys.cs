// Stand-in for Actipro's resource keys (not the maker's code), written from the callers in this repo.
// The brushes behind these keys are in Themes/Generic.xaml.
using System.Windows;

namespace ActiproSoftware.Windows.Themes
{
    public static class AssetResourceKeys
    {
        public static ComponentResourceKey ListHeaderBorderNormalBrushKey { get; } = new ComponentResourceKey(typeof(AssetResourceKeys), nameof(ListHeaderBorderNormalBrushKey));

        public static ComponentResourceKey RibbonTabControlBackgroundNormalBrushKey { get; } = new ComponentResourceKey(typeof(AssetResourceKeys), nameof(RibbonTabControlBackgroundNormalBrushKey));

        public static ComponentResourceKey RibbonTabControlBorderNormalBrushKey { get; } = new ComponentResourceKey(typeof(AssetResourceKeys), nameof(RibbonTabControlBorderNormalBrushKey));
    }
}
