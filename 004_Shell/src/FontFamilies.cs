/*
 * Keeps three font families that are looked up by resource key in the running WPF application's
 * resources. Each lookup is wrapped in a Lazy, so FindResource runs on the first Value access and
 * not when the class loads. Application.Current and its resources must therefore exist by then.
 * Each accessor returns the Lazy itself, so callers choose when to resolve it, and later reads
 * reuse the cached result.
 */
#nullable enable
using System;
using System.Linq;
using System.Windows;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ReactiveUI;
using System.Runtime.CompilerServices;
using Obvilin.BlipData.Common;

public static class FontFamilies
{
    /// <summary>
    /// FindResource throws when the key is missing, and with the default Lazy mode that exception
    /// is cached and rethrown on each later Value access; a resource of another type gives null
    /// through 'as'.
    /// </summary>
    private static readonly global::System.Lazy<global::System.Windows.Media.FontFamily> primaryFont = new global::System.Lazy<global::System.Windows.Media.FontFamily>(() => global::System.Windows.Application.Current.FindResource(global::StringTable.Lookup(-274366680)) as global::System.Windows.Media.FontFamily);
    private static readonly global::System.Lazy<global::System.Windows.Media.FontFamily> resourceFont = new global::System.Lazy<global::System.Windows.Media.FontFamily>(() => global::System.Windows.Application.Current.FindResource(global::StringTable.Lookup(-274366626)) as global::System.Windows.Media.FontFamily);
    private static readonly global::System.Lazy<global::System.Windows.Media.FontFamily> secondaryFont = new global::System.Lazy<global::System.Windows.Media.FontFamily>(() => global::System.Windows.Application.Current.FindResource(global::StringTable.Lookup(-274366603)) as global::System.Windows.Media.FontFamily);

    public static global::System.Lazy<global::System.Windows.Media.FontFamily> PrimaryFont()
    {
        return primaryFont;
    }

    public static global::System.Lazy<global::System.Windows.Media.FontFamily> ResourceFont()
    {
        return resourceFont;
    }

    public static global::System.Lazy<global::System.Windows.Media.FontFamily> SecondaryFont()
    {
        return secondaryFont;
    }
}
