/*
 * Brings another process's main window to the front through user32 calls, restoring it first if it
 * is minimised. A process whose main window handle is zero or can't be read is left alone, while a
 * failed restore or foreground switch raises InvalidOperationException.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace Obvilin.Client.Core
{
    internal class ActivateOtherProcess
    {
        [DllImport("user32")]
        private static extern int IsIconic(IntPtr hwnd);

        [DllImport("user32")]
        private static extern int OpenIcon(IntPtr hwnd);

        [DllImport("user32")]
        private static extern int SetForegroundWindow(IntPtr hwnd);

        public static void ActivateProcess(Process process)
        {
            if (process == null)
                throw new ArgumentNullException("process", "Process is null.");

            IntPtr hWnd;
            // Reading the handle can throw, for example once the process has exited. That case is
            // treated like having no window, so the method returns without doing anything.
            try { hWnd = process.MainWindowHandle; } catch { hWnd = IntPtr.Zero; }

            if (hWnd != IntPtr.Zero)
            {
                bool iconised = (0 != IsIconic(hWnd));
                if (iconised)
                {
                    int isOpenIcon = OpenIcon(hWnd);
                    if (isOpenIcon == 0)
                        throw new InvalidOperationException("Unable to open the iconised main window of the process.");
                }

                int isSetForegroundWindow = SetForegroundWindow(hWnd);
                if (isSetForegroundWindow == 0)
                    throw new InvalidOperationException("Unable to bring the main window of the process to the foreground.");
            }
        }
    }
}
