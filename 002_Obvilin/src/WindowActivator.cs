using System;
using System.Runtime.InteropServices;
using Diagnostics = System.Diagnostics;

internal sealed class WindowActivator
{
    [DllImport("user32")]
    private static extern int IsIconic(IntPtr hwnd);
    [DllImport("user32")]
    private static extern int OpenIcon(IntPtr hwnd);
    [DllImport("user32")]
    private static extern int SetForegroundWindow(IntPtr hwnd);

    public static void ActivateWindow(Diagnostics.Process a)
    {
        if (null == a)
        {
            throw new ArgumentNullException(
              "processObject",
              "Does not reference an existing object. "
              );
        }

        IntPtr handle;

        // MainWindowHandle throws for a process that has exited. That case and a process with no
        // main window both leave handle zero, and the method then returns without doing anything.
        try { handle = a.MainWindowHandle; }
        catch { handle = IntPtr.Zero; }

        if (handle != IntPtr.Zero)
        {
            bool minimized = (0 != IsIconic(handle));

            // A minimized window is restored before the foreground attempt. If restoring fails,
            // the method throws and never tries SetForegroundWindow.
            if (minimized)
            {
                int restored = OpenIcon(handle);
                if (0 == restored)
                {
                    throw new InvalidOperationException(
                      "An error must have occurred while trying to restore the window as a window from its minimized state. "
                      );
                }
            }

            // SetForegroundWindow returns zero when the window was not brought forward, and that
            // surfaces here as InvalidOperationException.
            int activated = SetForegroundWindow(handle);
            if (0 == activated)
            {
                throw new InvalidOperationException(
                  "An unknown error occured when trying to bring the process to the foreground."
                  );
            }
        }
    }
}
