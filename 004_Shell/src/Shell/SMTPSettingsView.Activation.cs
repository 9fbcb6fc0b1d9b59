using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using ReactiveUI;
using Obvilin.Service.Shared;
using SmtpSettingsViewModel = Obvilin.Console.Windows.Controls.SMTPSettingsViewModel.SmtpSettingsViewModel;
using SmtpFieldError = Obvilin.Console.Windows.Controls.SMTPSettingsViewModel.SmtpFieldError;

namespace Shell
{
    public sealed partial class SMTPSettingsView
    {
        /// <summary>
        /// Binds the form to its view model while the view is active: the fields (the TLS mode
        /// through the encryption box's item tags), the validation notes, validation on focus
        /// changes, the verification overlay, and save (at once) and test (after verification).
        /// </summary>
        private void OnActivated(CompositeDisposable disposables)
        {
            this.Bind(ViewModel, vm => vm.Host, v => v.HostNameTextBox.Text).DisposeWith(disposables);
            this.Bind(ViewModel, vm => vm.Port, v => v.PortEditBox.Value, ToNullableIntValue, ToPortOrDefault).DisposeWith(disposables);
            this.Bind(ViewModel, vm => vm.TLSMode, v => v.EncryptionComboBox.SelectedIndex,
                mode => GetEncryptionIndex(SMTPConstants.ToString(mode)),
                index => SMTPConstants.TryParse(GetEncryptionTag(index)) ?? SMTPTLSMode.NoTLS).DisposeWith(disposables);
            this.Bind(ViewModel, vm => vm.Username, v => v.UsernameTextBox.Text).DisposeWith(disposables);
            this.Bind(ViewModel, vm => vm.SendFrom, v => v.SenderAddressTextBox.Text).DisposeWith(disposables);
            this.Bind(ViewModel, vm => vm.VerificationAddress, v => v.ReplyToTextBox.Text).DisposeWith(disposables);

            RoutedEventHandler passwordChanged = (_, _) => ViewModel.Password = PasswordInput.Password;
            PasswordInput.PasswordChanged += passwordChanged;
            Disposable.Create(() => PasswordInput.PasswordChanged -= passwordChanged).DisposeWith(disposables);

            this.WhenAnyValue(v => v.ViewModel.ValidationResults).Subscribe(report =>
            {
                SmtpFieldError? FailureOf(SmtpSettingsViewModel field)
                    => report != null && report.Errors.TryGetValue(field, out var failure) ? failure : null;
                HostField.ValidationNoteInfo = ValidateHost(true, HostNameTextBox, FailureOf(SmtpSettingsViewModel.Host));
                UsernameField.ValidationNoteInfo = ValidateUsername(true, UsernameTextBox, FailureOf(SmtpSettingsViewModel.Username));
                PasswordField.ValidationNoteInfo = ValidatePassword(true, PasswordInput, FailureOf(SmtpSettingsViewModel.Password));
            }).DisposeWith(disposables);

            GetFocusEvents(HostNameTextBox).Merge(GetFocusEvents(UsernameTextBox)).Merge(GetFocusEvents(PasswordInput))
                .Subscribe(OnFieldFocusChanged).DisposeWith(disposables);

            this.WhenAnyValue(v => v.ViewModel.CurrentVerificationState).Subscribe(ShowVerificationState).DisposeWith(disposables);

            this.BindCommand(ViewModel, vm => vm.SaveCommand, v => v.SaveButton).DisposeWith(disposables);
            this.BindCommand(ViewModel, vm => vm.VerifyCommand, v => v.TestButton).DisposeWith(disposables);
        }
    }
}
