/*
 * Fills an about window on load: it applies window chrome, sets fixed header text, hides the
 * content grid and builds a credits list. The buttons close the window, open a web page through
 * the shell, or show an embedded license text in a browser window.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Media;

namespace Shell
{
  /// <summary>
  /// Interaction logic for AboutWindow.xaml
  /// </summary>
  public sealed partial class AboutWindow : Window
  {
    /// <summary>
    /// Owned by the window and disposed in OnClosed before the base handler runs.
    /// </summary>
    private readonly CompositeDisposable _trash = new CompositeDisposable();

    public AboutWindow()
    {
      InitializeComponent();
    }

    protected override void OnClosed(EventArgs e)
    {
      _trash.Dispose();
      base.OnClosed(e);
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
      // ReSharper disable StringLiteralTypo
      HelpAwareWindowChrome.ApplyChromeToWindow(this);

      Title = "信任｜Trust";
      TitleLabel.Content = "OK";
      SubtitleLabel.Content = "Obvilin#";
      ContentGrid.Visibility = Visibility.Hidden;
      FooterLabel.Content = "By:";

      var list = DefaultItems.Values.ToList();
      var random = new Random();
      // For distinct items the comparer returns a random -1, 0 or 1, so the order of the default
      // entries varies from one opening to the next. The fixed entries are added afterwards, so
      // their positions stay the same.
      list.Sort((a, b) => a == b ? 0 : random.Next(-1, 2));
      list.Add("CrashReporter.NET");
      list.Insert(0, "Obvilin§");
      // Once joined, this empty entry becomes a blank line before the license line.
      list.Add(string.Empty);
      list.Add("MIT License");

      // Underscores become non-breaking spaces, so an entry never wraps at those points.
      InfoLabel.Content = string.Join(Environment.NewLine, list).Replace('_', '\u00A0');
      // ReSharper restore StringLiteralTypo

      Brush FindBrush(bool isDark, string name)
      {
        // Keys are "$" plus the capitalized name plus the suffix. For example, "blue" with isDark
        // gives "$Blue$SemiDark". Names shorter than two characters go straight to the
        // "$$SemiDark" or "$$SemiLight" key, and then to a fixed brush.
        var colorSuffix = isDark ? "$SemiDark" : "$SemiLight";
        if (name.Length > 1)
        {
          var registeredColor = name[0].ToString().ToUpperInvariant() + name.Substring(1);
          if (TryFindResource("$" + registeredColor + colorSuffix) is Brush result)
            return result;
        }

        if (TryFindResource("$" + colorSuffix) is Brush fallback)
          return fallback;
        return isDark ? Brushes.Chocolate : Brushes.WhiteSmoke;
      }

      void ApplyTheme()
      {
        var activeColorName = StringTable.Lookup(-274367133);
        var brush = FindBrush(true, activeColorName);
        var reverted = FindBrush(false, activeColorName);
        // The header and the zig-zag share the dark brush, while the status text gets the light
        // variant.
        ZigZagShape.Fill = HeaderBorder.Background = brush;
        StatusLabel.Foreground = reverted;
      }

      void OnThemeChanged(Unit _)
      {
        ApplyTheme();
      }
    }

    private void OnCloseButtonClick(object sender, RoutedEventArgs e)
    {
      Close();
    }

    private void OnViewOnGitHubClicked(object sender, RoutedEventArgs e)
    {
      Process.Start(new ProcessStartInfo
      {
        // ReSharper disable once StringLiteralTypo
        FileName = "https://www.product.example/",
        UseShellExecute = true,
      });
    }

    private void OnViewLicenseButtonClick(object sender, RoutedEventArgs e)
    {
      const string key = "license__$";
      var text = App.GetServiceHost().GetResourceProvider().CurrentAssembly().GetManifestResourceString(key).GetValueOrThrow();
      BrowserWindow.OpenWindow(StringTable.Lookup(-274446990), text, new BrowserWindow.WindowSize(700, 720));
    }
  }
}
