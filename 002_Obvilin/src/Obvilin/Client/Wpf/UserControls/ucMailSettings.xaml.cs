/*
 * Lets the user edit, test, save or clear the SMTP mail settings kept for a universe. SetUniverse
 * stores the universe and loads its stored values, through a MailSettingsViewModel, into the form
 * fields. The Save and test-send handlers first call ValidateSettingsModel, which checks the
 * fields and copies them into the shared _currentSettings only when every check passes. Save then
 * copies that view model into a fresh Settings, and test-send builds mail settings from it for
 * MailTestSender. SetUniverse must run before any button handler, since each one reaches _universe
 * or _currentSettings.
 */
namespace Obvilin.Client.Wpf.UserControls
{
    using Obvilin.Client.Core;
    using Obvilin.ClientCommon;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net.Mail;
    using System.Text;
    using System.Windows;
    using System.Windows.Controls;

    public partial class ucMailSettings : SettingsControlWithUniverse
    {
        /// <summary>
        /// Holds the working copy that validation, saving, test-sending and clearing all share;
        /// every LoadSettings call replaces it with a new one built from storage.
        /// </summary>
        private MailSettingsViewModel _currentSettings;
        private Universe _universe;

        public ucMailSettings()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Entry point for this control; calling it again reloads the form from the new universe's
        /// storage.
        /// </summary>
        internal override void SetUniverse(Universe universe)
        {
            this._universe = universe;
            LoadSettings();
        }

        private void LoadSettings()
        {
            Settings settings = new Settings(_universe.RepositoryFactory);
            _currentSettings = new MailSettingsViewModel(settings);
            this.txtBoxHost.Text = _currentSettings.Host;
            this.txtBoxFrom.Text = _currentSettings.From;
            this.txtBoxPWD.Password = _currentSettings.Password;
            this.txtBoxUserName.Text = _currentSettings.Username;
            // A port of 0 is shown as an empty box, so a cleared configuration (btnNoServer_Click
            // stores 0) reloads blank, and validation then asks for a port.
            this.txtBoxPort.Text = _currentSettings.Port == 0 ? string.Empty : _currentSettings.Port.ToString();

            // These Tag strings must match the ones compared in ValidateSettingsModel and
            // btnNoServer_Click; if UseSSL is true but the method is neither known value, the
            // no-SSL tag is kept.
            string sslModeTagToLookFor = "NoUseSSL";
            if (_currentSettings.UseSSL)
            {
                if (_currentSettings.UseSSLMethod == UseSSLMethod.ExplicitSTARTTLS)
                {
                    sslModeTagToLookFor = "UseSSLExplicitSTARTTLS";
                }
                else if (_currentSettings.UseSSLMethod == UseSSLMethod.ImplicitSSL)
                {
                    sslModeTagToLookFor = "UseSSLImplicitSSL";
                }
            }

            // FirstOrDefault leaves the selection null when no item carries the tag;
            // ValidateSettingsModel reads a null selection as no SSL.
            this.dropDownSSLMode.SelectedItem = this.dropDownSSLMode.Items.OfType<ComboBoxItem>().FirstOrDefault(item => (item.Tag as string) == sslModeTagToLookFor);

            this.txtBoxTestMail.Clear();
        }

        private bool ValidateSettingsModel()
        {
            // read out textbox values
            string host = this.txtBoxHost.Text.Trim();
            string port = this.txtBoxPort.Text.Trim();
            int myPort = 0;
            string username = this.txtBoxUserName.Text.Trim();
            // The password and username are trimmed but not checked, so either may be empty.
            string password = this.txtBoxPWD.Password.Trim();
            string from = this.txtBoxFrom.Text.Trim();

            // all valid?
            List<string> errorsList = new List<string>();

            // check "Server"
            if (string.IsNullOrEmpty(host))
            {
                errorsList.Add("no server name specified");
            }

            // check "Port"
            if (string.IsNullOrEmpty(port) || !int.TryParse(port, out myPort))
            {
                errorsList.Add("no valid port value");
            }
            
            // check "From"
            if (string.IsNullOrEmpty(from) || !IsValidSingleAddress(from))
            {
                errorsList.Add("no valid sender mail address");
            }

            // any errors?
            if (errorsList.Any())
            {
                string s = string.Empty;
                // Builds the plural suffix, e.g. two errors give "The following 2 errors
                // occurred." and one gives "1 error".
                if (errorsList.Count > 1)
                {
                    s = "s";
                }

                StringBuilder b = new StringBuilder();
                b.Append("The following " + errorsList.Count + " error" + s + " occurred. Please check your input:" + Environment.NewLine + Environment.NewLine);
                foreach (var item in errorsList)
                {
                    b.Append("- " + item + Environment.NewLine);
                }

                ShowError(b.ToString());

                return false;
            }
            else
            {
                // The view model changes only after every check passes, so a failed validation
                // leaves the earlier values in place.
                _currentSettings.Host = host;
                _currentSettings.From = from;
                _currentSettings.Password = password;
                _currentSettings.Port = myPort;
                _currentSettings.Username = username;

                // first find in "ComboBox-selectableItems" the "ComboBox-selected" one ...
                var selectedComboBoxItem = this.dropDownSSLMode.SelectedItem as ComboBoxItem;
                // ... get Tag of "ComboBox-selected"
                string sslModeTag = selectedComboBoxItem == null ? null : selectedComboBoxItem.Tag as string;
                // if no Tag, then no ssl
                if (sslModeTag == null)
                {
                    sslModeTag = "NoUseSSL";
                }

                // For "NoUseSSL" the UseSSLMethod keeps its previous value, and Save still writes
                // it; a tag matching no case leaves UseSSL unchanged.
                switch (sslModeTag)
                {
                    case "NoUseSSL": _currentSettings.UseSSL = false; break;
                    case "UseSSLExplicitSTARTTLS": _currentSettings.UseSSL = true; _currentSettings.UseSSLMethod = UseSSLMethod.ExplicitSTARTTLS; break;
                    case "UseSSLImplicitSSL": _currentSettings.UseSSL = true; _currentSettings.UseSSLMethod = UseSSLMethod.ImplicitSSL; break;
                }

                return true;
            }
        }

        private void ShowError(string errorMsg)
        {
            MessageBox.Show(errorMsg, "Input Error", System.Windows.MessageBoxButton.OK, MessageBoxImage.Error);
        }

        private bool IsValidSingleAddress(string addr)
        {
            try
            {
                MailAddress firstAddr = new MailAddress(addr);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// The button stays disabled while work is pending; each early return re-enables it, and on
        /// the sending path the completion callback does.
        /// </summary>
        private void btnSendTest_Click(object sender, RoutedEventArgs e)
        {
            // disable UI
            this.btnSendTest.IsEnabled = false;

            // input correct?
            if (!ValidateSettingsModel())
            {
                this.btnSendTest.IsEnabled = true;
                return;
            }

            // to check: Are "recipients" valid mail addresses?
            foreach (var oneMail in this.txtBoxTestMail.Text.Split(new[] { ',', ';' }))
            {
                if (!IsValidSingleAddress(oneMail))
                {
                    ShowError("Please specify a valid e-mail address to send the test message to.");
                    this.btnSendTest.IsEnabled = true;
                    return;
                }
            }
            // 2. GET input
            var inputPair = Tuple.Create(
                _currentSettings.ToMailSettings(),
                new TestMail(txtBoxTestMail.Text.Trim(), "Test message from Obvilin Client on '" + Environment.UserDomainName + "\\" + Environment.MachineName, "Test message from Obvilin Client", null));

            // 3. Send mail
            MailTestSender.Send(inputPair.Item1, inputPair.Item2, this.Dispatcher, exception =>
            {
                // The callback receives the exception, or null on success, and re-enables the
                // button in both cases; the full exception text is logged at level 4 and shown to
                // the user.
                if (exception != null)
                {
                    wLog2.Log("error at mail sending: " + exception.ToString(), 4);
                    ShowError("An exception occured: " + exception.ToString());
                }
                else
                {
                    MessageBox.Show("Message sent. Please check your mail to validate.", "Information", MessageBoxButton.OK, MessageBoxImage.Information);
                }

                // enable UI
                this.btnSendTest.IsEnabled = true;
            });
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Reloads from storage, dropping both the field edits and any values already copied
            // into the view model.
            LoadSettings();
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            if (ValidateSettingsModel())
            {
                Settings settings = new Settings(_universe.RepositoryFactory);
                // Read before the overwrite below: a blank stored host marks a first-time setup,
                // which offers to open the Messages feature instead of showing the saved notice.
                bool contentAreEmpty = string.IsNullOrWhiteSpace(settings.SMTPHost);

                settings.SMTPHost = _currentSettings.Host;
                // The password goes through SetAndEncryptSMTPPassword instead of being assigned
                // directly.
                settings.SetAndEncryptSMTPPassword(_currentSettings.Password);
                settings.SMTPPort = _currentSettings.Port;
                settings.SMTPSenderAddress = _currentSettings.From;
                settings.SMTPUseSSL = _currentSettings.UseSSL;
                settings.SMTPUsername = _currentSettings.Username;
                settings.SMTPUseSSLMethod = _currentSettings.UseSSLMethod;

                if (contentAreEmpty)
                {
                    MessageBoxResult result = MessageBox.Show(
                        "Do you want to enable the Messages Service now? This will enable the mail notification for Obvilin Client events.",
                        "Information",
                        MessageBoxButton.YesNo,
                        MessageBoxImage.Question);

                    if (result == MessageBoxResult.Yes)
                    {
                        this.SettingsWindow.ShowFeature(SettingsFeatureToShow.Messages);
                    }
                }
                else
                {
                    MessageBox.Show("Your settings were successfully saved.", "Information", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
        }

        /// <summary>
        /// Clears the configuration at once, with no validation and no confirmation.
        /// </summary>
        private void btnNoServer_Click(object sender, RoutedEventArgs e)
        {
            this.txtBoxFrom.Text = string.Empty;
            this.txtBoxHost.Text = string.Empty;
            this.txtBoxPWD.Password = string.Empty;
            this.txtBoxPort.Text = string.Empty;
            this.txtBoxUserName.Text = string.Empty;
            // Unlike the FirstOrDefault in LoadSettings, First throws if no item carries the
            // "NoUseSSL" tag.
            this.dropDownSSLMode.SelectedItem = this.dropDownSSLMode.Items.OfType<ComboBoxItem>().First(c => c.Tag as string == "NoUseSSL");

            _currentSettings.Host = null;
            _currentSettings.From = null;
            _currentSettings.Password = null;
            _currentSettings.Port = 0;
            _currentSettings.Username = null;
            _currentSettings.UseSSL = false;

            // write to DB
            Settings settings = new Settings(_universe.RepositoryFactory);

            // Copies the just-cleared values, so host, sender and username become null and the
            // port 0; the next Save then sees a blank host and asks about the Messages feature
            // again. SMTPUseSSLMethod keeps its stored value.
            settings.SMTPHost = _currentSettings.Host;
            settings.SetAndEncryptSMTPPassword(_currentSettings.Password);
            settings.SMTPPort = _currentSettings.Port;
            settings.SMTPSenderAddress = _currentSettings.From;
            settings.SMTPUseSSL = _currentSettings.UseSSL;
            settings.SMTPUsername = _currentSettings.Username;

            MessageBox.Show("Your settings were successfully saved.", "Information", MessageBoxButton.OK, MessageBoxImage.Information);
        }
    }
}
