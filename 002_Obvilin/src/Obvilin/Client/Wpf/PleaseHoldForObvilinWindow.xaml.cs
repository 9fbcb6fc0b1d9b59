/*
 * Shows a start-up splash window that reports the current boot phase and refuses user attempts to
 * close it. SetPhase replaces the phase text shown to the user. ForceClose writes a timing table
 * of the boot phases to the log, then closes the window through its dispatcher after setting the
 * flag that the Closing handler checks. On load, the system menu style is removed from the native
 * window.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;
using Obvilin.ClientCommon;
using Obvilin.Shared.Wpf;

namespace Obvilin.Client.Wpf
{
    public partial class PleaseHoldForObvilinWindow
    {
        // http://www.dotnet247.com/247reference/msgs/40/203460.aspx
        // http://msdn.microsoft.com/en-us/library/ms632680.aspx
        private const int GWL_STYLE = -16;
        private const int WS_SYSMENU = 0x80000;
         
        /// <summary>
        /// Set only by the action that ForceClose queues; while it is false, Window_Closing cancels
        /// every close request.
        /// </summary>
        private bool _closing;

        [DllImport("user32.dll", SetLastError = true)]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        public PleaseHoldForObvilinWindow()
        {
            InitializeComponent();
            this.SetObvilinIcon();

            // HACK
            // WORDAROUND
            new ActiproSoftware.Windows.Controls.Grids.TreeListView();
            // Need to load Actipro assemblies into AssemblyLocationStore _before_ LicenseManager.Initialize() is called,
            // but calling LicenseManager.Initialize() here might cause a freeze, because this constructor is not run on
            // the STA thread, so we use this weird code to force loading them.

            labelStartingUp.Content = "Obvilin v" + GetType().Assembly.GetName().Version + " is starting...";
        }

        public void SetPhase(string s)
        {
            textBlockPhase.Text = s;
        }

        public void ForceClose()
        {
            // Each logged row holds the phase name padded to 75 characters, its elapsed time and
            // the running total. For example, phases of 2s and then 3s show totals of 2s and then
            // 5s.
            var q = Program.EndBootPhase();
            var log = new System.Collections.Generic.List<string>();
            log.Add("# Profiling of client start-up phases during this failed attempt:");
            var sum = TimeSpan.Zero;
            foreach (var i in q)
            {
                sum += i.Elapsed;
                log.Add(string.Format("{0,-75}  {1,10}   {2,10}", i.PhaseName, i.Elapsed, sum));
            }
            foreach (var l in log)
            {
                wLog2.Log(l, 5);
            }
            
            // The flag change and Close are queued on the window's dispatcher, so they run on the
            // thread that owns the window.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                _closing = true;
                Close();
            }));
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (_closing) return;
            // Cancelling here blocks every close, including Alt+F4, until ForceClose has set the
            // flag.
            e.Cancel = true;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            IntPtr hwnd = new WindowInteropHelper(this).Handle;
            // Clearing WS_SYSMENU removes the title bar's system menu and close button. The native
            // handle already exists when Loaded fires, so it can be changed here.
            SetWindowLong(hwnd, GWL_STYLE, GetWindowLong(hwnd, GWL_STYLE) & ~WS_SYSMENU);
        }
    }
}
