using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Shell
{
    public sealed partial class LoginWindow : Window
    {
        private LoginWindow.ILoginHost host;

        private bool validated;

        public LoginWindow()
        {
            InitializeComponent();
        }

        public void SetHost(LoginWindow.ILoginHost a)
        {
            this.host = a;
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs a)
        {
            base.OnClosing(a);
            // Only closes without a successful login reach the host; after success the window
            // closes quietly.
            if (!validated)
            {
                this.host.NotifyClosed();
            }
        }

        private void OnLoaded(object a, RoutedEventArgs b)
        {
            HelpAwareWindowChrome.ApplyChromeToWindow(this);
            // The host must be set before the window loads, since this reads it at once.
            PromptLabel.Content = StringTable.Lookup(-274437098) + this.host.GetPromptText();
            this.PasswordBadge.Visibility = (this.host.IsPasswordRequired() ? Visibility.Visible : Visibility.Collapsed);
            this.ProgressIndicator.Visibility = Visibility.Hidden;
        }

        private void OnCodePasting(object a, DataObjectPastingEventArgs b)
        {
            // Rewrites the paste only when the caret is at the start with nothing selected, so a
            // paste into the middle of a partial code goes through unchanged.
            if ((CodeInput.SelectionStart == 0) && (CodeInput.SelectionLength == 0))
            {
                string text = (b.SourceDataObject.GetData(b.FormatToApply) as string);
                if (text != null)
                {
                    text = text.Trim();
                    System.Text.RegularExpressions.Match match = System.Text.RegularExpressions.Regex.Match(text, StringTable.Lookup(-274406048));
                    if (match.Success)
                    {
                        // Joins the two matched groups with the separator to give the masked box
                        // one fixed form.
                        string text2 = match.Groups[StringTable.Lookup(-274405966)].Value + StringTable.Lookup(-274345712) + match.Groups[StringTable.Lookup(-274405373)].Value;
                        DataObject dataObject = new DataObject(DataFormats.Text, text2);
                        b.DataObject = dataObject;
                    }
                }
            }
        }

        private void OnSubmitClick(object a, RoutedEventArgs b)
        {
            ProgressIndicator.Visibility = Visibility.Visible;
            SubmitButton.IsEnabled = false;
            var code = this.CodeInput.MatchedText.Replace(StringTable.Lookup(-274345712), string.Empty);
            var accountPassword = (this.host.IsPasswordRequired() ? this.PasswordInput.Password : null);
            Task.Run(async () =>
            {
                var loggedIn = false;
                try
                {
                    // The host sees the code with every separator removed and gets null instead of
                    // a password when none is required.
                    loggedIn = await this.host.ValidateCredentialsAsync(code, accountPassword);
                    if (loggedIn)
                    {
                        // Set before Close is queued, so OnClosing sees a successful login and
                        // does not report a plain close to the host.
                        this.validated = true;
                    }
                }
                finally
                {
                    // Runs in finally so the button and progress bar are restored even if
                    // validation throws; UI work must go back to the dispatcher thread.
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        if (loggedIn)
                        {
                            this.Close();
                        }
                        else
                        {
                            SubmitButton.IsEnabled = true;
                            ProgressIndicator.Visibility = Visibility.Hidden;
                        }
                    }));
                }
            });
        }

        public interface ILoginHost
        {
            bool IsPasswordRequired();

            string GetPromptText();

            Task<bool> ValidateCredentialsAsync(string p0, string p1);

            void NotifyClosed();
        }
    }
}
