using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows;
using System.Windows.Media;
using Shell;

/// <summary>
/// A set of brushes associated with Obvilin's color palette
/// </summary>
public sealed class BrushProvider
{
    /// <summary>
    /// Read again on every theme change, so brushes follow the active theme.
    /// </summary>
    private readonly App source;
    /// <summary>
    /// Holds the theme subscription; nothing here disposes it, so it lives as long as the theme
    /// host keeps raising changes.
    /// </summary>
    private IDisposable package;
    private Dictionary<BadgeStyle, Brush> lookup;
    private Dictionary<BadgeStyle, Brush> _lookup;
    private readonly Subject<Unit> updates = new();
    /// <summary>
    /// Prepares a set of Obvilin-specific brushes
    /// </summary>
    /// <param name="a">An element whose resources provide the brushes</param>
    public BrushProvider(App a)
    {
        source = a;
        package = source.GetThemeChanged().ObserveOnDispatcher().Subscribe(
            x =>
            {
                // Runs on the dispatcher because TryFindResource and brush use must happen on the
                // UI thread.
                var _sets = surfaceBrushSets(_key => source.TryFindResource(_key));
                this.lookup = _sets.lookup;
                this._lookup = _sets._lookup;
                // Signals only after both maps are swapped, so listeners never read a mixed pair
                // of old and new brushes.
                this.updates.OnNext(Unit.Default);
            });
        // The initial load follows the subscription; a theme change before it is overwritten by
        // this read of the same resources.
        var sets = surfaceBrushSets(_key => source.TryFindResource(_key));
        this.lookup = sets.lookup;
        this._lookup = sets._lookup;
    }
    /// <summary>
    /// Prepares a set of Obvilin-specific brushes
    /// </summary>
    public BrushProvider()
    {
        // Without a theme host every lookup yields null, so every style gets the built-in fallback
        // brushes.
        var sets = surfaceBrushSets(_ => null);
        this.lookup = sets.lookup;
        this._lookup = sets._lookup;
    }
    /// <summary>
    /// Updates every time the brushes are refreshed
    /// </summary>
    public IObservable<Unit> GetChanged()
    {
        return updates;
    }
    /// <summary>
    /// Builds the light and dark maps for every BadgeStyle value; a resource missing or not a Brush
    /// falls back to a fixed translucent color.
    /// </summary>
    private static (Dictionary<BadgeStyle, Brush> lookup, Dictionary<BadgeStyle, Brush> _lookup) surfaceBrushSets(Func<object, object?> a)
    {
        // Default dark brush, alpha 153 of 255, about 60% opaque.
        var b = new SolidColorBrush(Color.FromArgb(153, 207, 0, 207));
        // Default light brush, alpha 100 of 255, about 39% opaque.
        var c = new SolidColorBrush(Color.FromArgb(100, 242, 151, 242));
        var e = new Dictionary<BadgeStyle, Brush>();
        var f = new Dictionary<BadgeStyle, Brush>();
        foreach (var i in Enum.GetValues(typeof(BadgeStyle)).Cast<BadgeStyle>())
        {
            // Both keys share a prefix and the style name and differ only in suffix, one key per
            // style and shade.
            var k = $"{StringTable.Lookup(-274398040)}{i}{StringTable.Lookup(-274397996)}";
            var m = $"{StringTable.Lookup(-274398040)}{i}{StringTable.Lookup(-274398005)}";
            if (a(m) is System.Windows.Media.Brush n == true)
            { e[i] = n; } else { e[i] = c; }
            if (a(k) is System.Windows.Media.Brush o == true)
            { f[i] = o; } else { f[i] = b; }
        }
        return (e, f);
    }
    /// <summary>
    /// Provides the light brush of a badge style
    /// </summary>
    /// <param name="a">A badge style</param>
    /// <returns>Its light brush</returns>
    public Brush GetLightBrush(BadgeStyle a)
    {
        // Unreachable for defined enum values, since every one is filled; only an undefined cast
        // value reaches the fallback.
        if (this.lookup.TryGetValue(a, out var found) == true) { return found; }
        else
        {
            return new SolidColorBrush(Color.FromArgb(255, 253, 234, 171));
        }
    }
    /// <summary>
    /// Provides the dark brush of a badge style
    /// </summary>
    /// <param name="a">A badge style</param>
    /// <returns>Its dark brush</returns>
    public Brush GetDarkBrush(BadgeStyle a)
    {
        // Same as the light lookup: only a BadgeStyle value outside the enum gets this opaque
        // fallback.
        if (this._lookup.TryGetValue(a, out var found) == true) { return found; }
        else
        {
            return new SolidColorBrush(Color.FromArgb(255, 183, 32, 32));
        }
    }
}
