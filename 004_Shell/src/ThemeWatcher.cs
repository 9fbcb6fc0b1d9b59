using System.Windows;
using System.Windows.Interop;
using Microsoft.Win32;
using Obvilin.Service.Shared;

public sealed partial class ThemeWatcher
{
    private MutableCurrentValue<bool> isDarkTheme;
    private HwndSource hwndSource;

    /// <summary>
    /// A hidden zero-size window supplies a message hook so theme changes can be observed.
    /// </summary>
    public ThemeWatcher()
    {
        isDarkTheme = new MutableCurrentValue<bool>(ReadIsDarkTheme(), Lifetime.AppLifetime);
        WindowHandleHost window = new WindowHandleHost
        {
            Width = 0d,
            Height = 0d,
            WindowStyle = WindowStyle.None,
            ShowInTaskbar = false,
            ShowActivated = false,
            Visibility = Visibility.Hidden
        };
        window.InitializeHandle();
        window.Show();
        hwndSource = PresentationSource.FromVisual(window) as HwndSource;
        // Reading Handle makes sure the native window exists before the hook is added.
        _ = hwndSource.Handle;
        hwndSource.AddHook(WndProc);
    }

    /// <summary>
    /// Removes the hook only; the hidden window stays.
    /// </summary>
    public void StopWatching()
    {
        hwndSource.RemoveHook(WndProc);
    }

    /// <summary>
    /// A registry value of 1 means light and 0 means dark; any other or missing value is treated as
    /// light, so the result is false.
    /// </summary>
    private bool ReadIsDarkTheme()
    {
        try
        {
            object value = Registry.GetValue(StringTable.Lookup(-274417169), StringTable.Lookup(-274417598), 0);
            bool? usesLightTheme = null;
            if (value is int number)
            {
                switch (number)
                {
                    case 1:
                        usesLightTheme = true;
                        break;
                    case 0:
                        usesLightTheme = false;
                        break;
                    default:
                        usesLightTheme = null;
                        break;
                }
            }
            else if (value is bool flag)
            {
                usesLightTheme = flag;
            }
            return !(usesLightTheme ?? true);
        }
        catch
        {
        }
        return false;
    }

    public ICurrentValue<bool> GetTheme()
    {
        return isDarkTheme.CurrentValue;
    }

    private void RefreshTheme()
    {
        isDarkTheme.Update(ReadIsDarkTheme());
    }
}
