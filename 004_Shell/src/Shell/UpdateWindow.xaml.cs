/*
 * Checks a release for an update and, if one is found, lets the user launch it. ShowUpdateInfo
 * disables the download button, queries the service off the UI thread, and marshals the result
 * back through the Dispatcher into availableUpdate. Ok then starts the stored update and shuts the
 * app down.
 */
#nullable enable
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;

namespace Shell
{
    /// <summary>
    /// UpdateWindow.xaml 的交互逻辑
    /// </summary>
    public sealed partial class UpdateWindow : Window
    {
        /// <summary>
        /// Stays null until a check returns an update, so Ok only closes the window before then.
        /// </summary>
        private AppConfig? availableUpdate;

        public UpdateWindow()
        {
            InitializeComponent();
        }

        internal void ShowUpdateInfo(ReleaseInfo release)
        {
            titleLabel.Content = "Checking update " + release.GetDisplayName() + StringTable.Lookup(-274446476);
            messageLabel.Content = "Contacting server...";
            downloadButton.IsEnabled = false;

            // Task.Run keeps the server call off the UI thread; every control change goes back
            // through Dispatcher because WPF controls accept updates only from their own thread.
            Task.Run(async () =>
            {
                AppConfig? update;
                try
                {
                    update = await App.Current().GetServiceInfo().CheckForUpdateAsync(release);
                }
                catch (Exception ex)
                {
                    await Dispatcher.BeginInvoke(new Action(() =>
                    {
                        messageLabel.Content = "Update check failed: " + ex.Message;
                    }));
                    // Returning here leaves availableUpdate unset and the download button
                    // disabled.
                    return;
                }
                await Dispatcher.BeginInvoke(new Action(() =>
                {
                    this.availableUpdate = update;
                    if (update == null)
                    {
                        messageLabel.Content = "No updates available";
                    }
                    else
                    {
                        messageLabel.Content = StringTable.Lookup(-274446545);

                        downloadButton.IsEnabled = true;
                    }
                }));
            });
        }

        private void Cancel(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Ok(object sender, RoutedEventArgs e)
        {
            Close();

            var update = availableUpdate;
            if (update != null)
            {
                // UseShellExecute lets the OS open the path with its associated handler.
                Process.Start(new ProcessStartInfo(update.GetFullPath())
                {
                    UseShellExecute = true,
                });
                App.Current().Shutdown();
            }
        }
    }
}
