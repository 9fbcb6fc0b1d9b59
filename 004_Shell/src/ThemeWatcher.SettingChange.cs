using System;

public sealed partial class ThemeWatcher
{
    /// <summary>
    /// WM_SETTINGCHANGE: Windows sends it when the light/dark app mode is switched.
    /// </summary>
    private const int SettingChangeMessage = 0x001A;

    private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
    {
        if (msg == SettingChangeMessage)
            RefreshTheme();
        return IntPtr.Zero;
    }
}
