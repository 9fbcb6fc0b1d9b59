using System;
using System.Windows;
using System.Windows.Interop;
using Windows = System.Windows.Forms;

/// <summary>
/// Wraps the native handle of a window so that it can be used as the owner of a dialog box.
/// </summary>
internal sealed class WindowOwnerHelper : Windows::IWin32Window
{
    private readonly nint _windowHandle;
    /// <summary>
    /// Private, so instances come only from FromWindow.
    /// </summary>
    private WindowOwnerHelper(nint windowHandle)
    {
        _windowHandle = windowHandle;
    }

    /// <summary>
    /// Gets the native handle of the specified window.
    /// </summary>
    public nint Handle
    {
        get
        {
            return _windowHandle;
        }
    }
    /// <summary>
    /// Creates a reference to the specified window that can be used as the parent of a dialog box.
    /// </summary>
    /// <param name="window">The window to reference.</param>
    /// <returns>An instance of <see cref="Windows.IWin32Window"/>.</returns>
    public static Windows::IWin32Window FromWindow(Window window)
    {
        WindowInteropHelper helper = new WindowInteropHelper(window);
        // EnsureHandle creates the native window if it has not been shown yet, so a window can own
        // a dialog before it appears.
        return new WindowOwnerHelper(helper.EnsureHandle());
    }
}
