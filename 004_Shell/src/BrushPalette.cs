/*
 * Groups a Badge with its three brushes. ToString shows only the badge label and container.
 */
#nullable enable

using System.Windows.Media;

public sealed record BrushPalette(
        Badge Badge,
        Brush BackgroundBrush,
        Brush ForegroundBrush,
        Brush BorderBrush
    )
{
    public override string ToString() =>
        $"{StringTable.Lookup(-274370924)}{Badge.Label}{StringTable.Lookup(-274345712)}{Badge.GetContainer()}{StringTable.Lookup(-274370737)}";
}
