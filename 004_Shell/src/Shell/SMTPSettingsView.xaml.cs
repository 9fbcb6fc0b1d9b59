using ReactiveUI;
using Obvilin.Service.Shared;
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Obvilin.Console.Common.Connections;
using Obvilin.Known;
using SmtpFieldError = Obvilin.Console.Windows.Controls.SMTPSettingsViewModel.SmtpFieldError;
using SmtpSettingsViewModel = Obvilin.Console.Windows.Controls.SMTPSettingsViewModel.SmtpSettingsViewModel;

namespace Shell
{
    public sealed partial class SMTPSettingsView : SmtpSettingsViewBase, IValidatingView<SmtpSettingsViewModel, SmtpFieldError>, ICriteriaView
    {
        private static InAppLogger Logger = InAppLog.MakeLogger(StringTable.Lookup(-274349088));

        public Lifetime VerificationSourceProperty
        {
            get;
            set;
        }

        public ICurrentValue<IServiceConfigurationConnection> SendServiceProperty
        {
            get;
            set;
        }

        public SMTPSettingsView()
        {
            InitializeComponent();

            // The grid is registered before activation, so TrackItem calls made after activation
            // have a panel to attach to.
            VerificationPanelView.Attach(VerificationGrid, null, false);

            this.WhenActivated(OnActivated, null);
        }

        public void ConfigureSaver()
        {
            ViewModel.Saver = SaveAsync;
        }

        public void TearDown()
        {
            VerificationPanelView.TearDown();
        }

        /// <summary>
        /// The paste is rewritten only when the caret is at the start with nothing selected and the
        /// trimmed text matches the code pattern. Any other paste goes through unchanged.
        /// </summary>
        private void OnVerificationCodePasting(object sender, DataObjectPastingEventArgs e)
        {
            if (VerificationCodeBox.SelectionStart != 0 || VerificationCodeBox.SelectionLength != 0)
            {
                return;
            }

            if (e.SourceDataObject.GetData(e.FormatToApply) is not string pasted)
            {
                return;
            }

            pasted = pasted.Trim();
            if (Regex.IsMatch(pasted, StringTable.Lookup(-274430559)))
            {
                e.DataObject = new DataObject(DataFormats.Text, pasted);
            }
        }

        private void OnAbandonVerifyClick(object sender, RoutedEventArgs e)
        {
            ViewModel.AbandonVerify();
        }

        private void OnVerificationCodeChanged(object sender, TextChangedEventArgs e)
        {
            // This uses the same pattern as the paste handler, so the view model only sees codes
            // in the accepted form.
            if (Regex.IsMatch(VerificationCodeBox.MatchedText, StringTable.Lookup(-274430559)))
            {
                ViewModel.ConsiderVerificationCode(VerificationCodeBox.MatchedText);
            }
        }

        /// <summary>
        /// A null state hides the overlay. StatusGrid spans all three rows at ZIndex 1, so while it
        /// is shown it covers the form.
        /// </summary>
        private void ShowVerificationState(VerificationState? state)
        {
            if (!state.HasValue)
            {
                StatusGrid.Visibility = Visibility.Collapsed;
                return;
            }

            VerificationState current = state.Value;
            StatusGrid.Visibility = Visibility.Visible;

            if (current.IsAwaitingCode())
            {
                StatusTextBlock.Visibility = Visibility.Visible;
                StatusTextBlock.Text = StringTable.Lookup(-274430974) + current.GetRecipient() + StringTable.Lookup(-274430913);
                DetailTextBlock.Visibility = Visibility.Collapsed;
                HeaderTextBlock.Visibility = Visibility.Collapsed;
                InfoTextBox.Text = current.GetMessage();
                // The code box is cleared each time a code is awaited, so an earlier entry is
                // never resubmitted.
                VerificationCodeBox.Text = string.Empty;
                VerificationCodeBox.Visibility = Visibility.Visible;
                ConfirmButton.Visibility = Visibility.Visible;
                AbandonButton.Visibility = Visibility.Collapsed;
                return;
            }

            StatusTextBlock.Visibility = Visibility.Collapsed;
            InfoTextBox.Text = current.GetMessage();
            HeaderTextBlock.Visibility = Visibility.Visible;
            DetailTextBlock.Visibility = Visibility.Visible;
            DetailTextBlock.Text = current.Detail ?? string.Empty;
            VerificationCodeBox.Visibility = Visibility.Collapsed;
            ConfirmButton.Visibility = Visibility.Collapsed;
            AbandonButton.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Items are counted only over ComboBoxItem entries, the same filter GetEncryptionTag uses,
        /// so the two stay inverse. The result is -1 when no item has the tag.
        /// </summary>
        private int GetEncryptionIndex(string tag)
        {
            int index = 0;
            foreach (ComboBoxItem item in EncryptionComboBox.Items.OfType<ComboBoxItem>())
            {
                if (item.Tag is string itemTag && itemTag == tag)
                {
                    return index;
                }

                index++;
            }

            return -1;
        }

        private string GetEncryptionTag(int index)
        {
            // This returns null for an out-of-range index, including -1, or for an item whose Tag
            // is not a string.
            ComboBoxItem item = EncryptionComboBox.Items.OfType<ComboBoxItem>().ElementAtOrDefault(index);
            if (item is not null && item.Tag is string tag)
            {
                return tag;
            }

            return null;
        }

        private void OnFieldFocusChanged(RoutedEventArgs e)
        {
            ViewModel.CauseValidation();
        }

        /// <summary>
        /// Sends the settings to the service in one of two ways. With a verification address, only
        /// a verify request goes out now and the set-settings message is held in a
        /// VerificationOperation; without one, the settings are sent at once. In both paths a
        /// missing endpoint or a password that TryEncryptPassword cannot encrypt ends the save
        /// silently: nothing is sent and no SavingOperation is set.
        /// </summary>
        private async Task SaveAsync(SaveRequest request)
        {
            string verificationAddress = request.VerificationAddress;
            if (verificationAddress != null)
            {
                IServiceConfigurationConnection widgetactorref = SendServiceProperty?.Value;
                if (widgetactorref is null)
                {
                    return;
                }

                ClientIdentity settings = request.GetSettings();
                SMTPSettingsPasswordEncryption.EncryptedResults? encryption = SMTPSettingsPasswordEncryption.TryEncryptPassword(settings.GetDisplayName());
                if (!encryption.HasValue)
                {
                    return;
                }

                SMTPSettingsPasswordEncryption.EncryptedResults mode = encryption.Value;
                // A fresh token for each attempt goes with the verify request and into the
                // operation, tying the two together.
                Guid token = Guid.NewGuid();
                TrackingHandle vmdriver = VerificationPanelView.TrackItem(StringTable.Lookup(-274430618), TrackingKind.Default, null);
                BlipSetSMTPSettingsMessageToService msg = new BlipSetSMTPSettingsMessageToService(false, settings.GetHost(), settings.GetPort(), SMTPConstants.ToString(settings.GetApplication()), settings.Username, mode.PasswordSalt, mode.PasswordEncrypted, settings.GetDomain());

                // The callback looks up SendServiceProperty again rather than reusing
                // widgetactorref, so it sends to whatever endpoint is current when it runs, and it
                // drops the message if that is null.
                VerificationOperation soophandler = new VerificationOperation(vmdriver, token, msg, verificationAddress,
                    blipsettings =>
                    {
                        IServiceConfigurationConnection endpoint = SendServiceProperty?.Value;
                        if (endpoint is null)
                        {
                            return;
                        }

                        ViewModel.SavingOperation = VerificationPanelView.TrackItem(StringTable.Lookup(-274428082), TrackingKind.Default, null);
                        endpoint.SendMessage(blipsettings);
                    });
                // The operation is stored before the verify request is sent, so it is in place
                // before any reply can arrive.
                ViewModel.CurrentVerifyInfo = soophandler;
                widgetactorref.SendMessage(new BlipVerifySMTPSettingsMessageToService(settings.GetHost(), settings.GetPort(), SMTPConstants.ToString(settings.GetApplication()), settings.Username, mode.PasswordSalt, mode.PasswordEncrypted, settings.GetDomain(), verificationAddress, token));
            }
            else
            {
                IServiceConfigurationConnection widgetactorref = SendServiceProperty?.Value;
                if (widgetactorref is null)
                {
                    return;
                }

                ClientIdentity settings = request.GetSettings();
                SMTPSettingsPasswordEncryption.EncryptedResults? encryption = SMTPSettingsPasswordEncryption.TryEncryptPassword(settings.GetDisplayName());
                if (!encryption.HasValue)
                {
                    return;
                }

                SMTPSettingsPasswordEncryption.EncryptedResults mode = encryption.Value;
                ViewModel.SavingOperation = VerificationPanelView.TrackItem(StringTable.Lookup(-274428082), TrackingKind.Default, null);
                BlipSetSMTPSettingsMessageToService resultings = new BlipSetSMTPSettingsMessageToService(false, settings.GetHost(), settings.GetPort(), SMTPConstants.ToString(settings.GetApplication()), settings.Username, mode.PasswordSalt, mode.PasswordEncrypted, settings.GetDomain());
                widgetactorref.SendMessage(resultings);
            }
        }

        private static bool InvertBool(bool value)
        {
            return !value;
        }

        private static Visibility VisibleIfTrue(bool value)
        {
            return value ? Visibility.Visible : Visibility.Collapsed;
        }

        private static Visibility CollapsedIfTrue(bool value)
        {
            return value ? Visibility.Collapsed : Visibility.Visible;
        }

        private static int? ToNullableIntValue(ushort value)
        {
            return value;
        }

        /// <summary>
        /// A null value falls back to port 25. The cast to ushort keeps only the low 16 bits, so
        /// 70000 becomes 4464 and -1 becomes 65535.
        /// </summary>
        private static ushort ToPortOrDefault(int? value)
        {
            return (ushort)(value ?? 25);
        }

        /// <summary>
        /// A null error gives no status. Empty is the only case returned with true, and unlisted
        /// errors show the generic text followed by the enum name.
        /// </summary>
        private static ValidationStatus ValidateHost(bool isValid, TextBox box, SmtpFieldError? error)
        {
            if (error is null)
            {
                return null;
            }

            switch (error.Value)
            {
                case SmtpFieldError.Empty:
                    return (ValidationStatus)(StringTable.Lookup(-274404507), true);

                case SmtpFieldError.LongerThanMax:
                    return (ValidationStatus)(StringTable.Lookup(-274430565), false);

                default:
                    return (ValidationStatus)(StringTable.Lookup(-274358661) + error.Value.ToString(), false);
            }
        }

        private static ValidationStatus ValidatePassword(bool isValid, PasswordBox box, SmtpFieldError? error)
        {
            if (error is null)
            {
                return null;
            }

            switch (error.Value)
            {
                case SmtpFieldError.ShorterThanMin:
                    return (ValidationStatus)(StringTable.Lookup(-274404458), false);

                case SmtpFieldError.LongerThanMax:
                    return (ValidationStatus)(StringTable.Lookup(-274404422), false);

                case SmtpFieldError.Empty:
                    return (ValidationStatus)(StringTable.Lookup(-274404507), true);

                default:
                    return (ValidationStatus)(StringTable.Lookup(-274358661) + error.Value.ToString(), false);
            }
        }

        private static ValidationStatus ValidateUsername(bool isValid, TextBox box, SmtpFieldError? error)
        {
            if (error is null)
            {
                return null;
            }

            switch (error.Value)
            {
                case SmtpFieldError.Invalid:
                    return (ValidationStatus)(StringTable.Lookup(-274404549), false);

                case SmtpFieldError.LongerThanMax:
                    return (ValidationStatus)(StringTable.Lookup(-274404513), false);

                case SmtpFieldError.Empty:
                    return (ValidationStatus)(StringTable.Lookup(-274404507), true);

                default:
                    return (ValidationStatus)(StringTable.Lookup(-274358661) + error.Value.ToString(), false);
            }
        }

        /// <summary>
        /// Both gaining and losing focus are merged, so validation runs on each of them.
        /// </summary>
        private static IObservable<RoutedEventArgs> GetFocusEvents(Control control)
        {
            return control.Events().GotFocus.Merge(control.Events().LostFocus);
        }
    }
}
