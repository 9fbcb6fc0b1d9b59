using ActiproSoftware.Windows.Controls.Editors;
using ReactiveUI;
using Obvilin.Console.Windows.Controls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Obvilin.RelayCommunicationCommon;
using Obvilin.Backend.Client;
using Obvilin.Console.Common;
using MessagePack;

namespace Shell
{
    /// <summary>
    /// Interaction logic for LoginAccountView.xaml
    /// </summary>
    public sealed partial class LoginAccountView2 : ViewBase4, IValidatingView<LoginAccountViewModel.LoginRequest, LoginAccountViewModel.ValidationFailure>, ICriteriaView
    {

        public LoginAccountView2()
        {
            InitializeComponent();
            // In the designer, the view skips tracking, view model and command setup.
            if (DesignerProperties.GetIsInDesignMode(this))
            {
                return;
            }
            this.hostBehavior.Attach(this.rootGrid, null, false);
            this.ViewModel = new LoginAccountViewModel();
            this.doLogin = ReactiveCommand.CreateFromTask(this.PerformLogin);
            this.WhenActivated(setup);
        }

        private Action<DirectoryAccountLoginOutcome?>? postAction;

        private IObvilinDirectoryService<NodeIdentity, CertificateKeyProvider> loginService;

        private bool IsViewModelDirty;

        public void SetResultCallback(Action<DirectoryAccountLoginOutcome?> a)
        {
            postAction = a;
            this.FocusSignInButton();
        }

        public void FocusSignInButton()
        {
            ButtonExtensions.InvokeIfEnabled(this.signInButton);
        }

        public Action SignInFinished { get; internal set; }
        public Action SignInSucceeded { get; internal set; }

        ReactiveCommand<Unit, Unit> doLogin;
        private async Task PerformLogin()
        {
            NodeIdentity target = App.Current().ActiveTarget;

            using (this.hostBehavior.TrackItem(StringTable.Lookup(-274404360), TrackingKind.Default, null))
            {
                Window window = Window.GetWindow(this);

                // A pending verification's email takes precedence over whatever is typed in the
                // email box.
                string email = this.ViewModel.LoginVerification?.GetLoginEmailAddress() ?? this.ViewModel.Email;
                string password = this.ViewModel.Password;

                bool requiresTotp = this.ViewModel.RequiresTwoFactorAuth;
                // The code field may hold "123 456" after a paste, so spaces are stripped before
                // sending, giving "123456". With no two-factor prompt shown, null is sent instead
                // of the field's text.
                string? totp = requiresTotp ? this.ViewModel.TwoFactorAuth.Replace(" ", string.Empty) : null;
                // An account alternative is sent only when the discriminator choice is shown or a
                // pending verification is locked; otherwise the service gets null.
                string? alt = this.ViewModel.RequiresDiscriminator || this.ViewModel.LoginVerification?.IsLocked() == true ? this.ViewModel.EffectiveLoginAlternative : null;

                bool success = false;
                bool hasTotp = false;
                bool hasAlternatives = false;
                // Message boxes are shown only when no result callback is set; a caller that sets
                // one gets the outcome instead.
                bool showMessages = this.postAction == null;
                DirectoryAccountLoginOutcome? outcome = null;
                IReadOnlyList<string>? alternatives = null;

                try
                {
                    var result = await this.loginService.AccountLoginConsole(target, email, alt, password, totp);

                    if (result.Outcome == DirectoryAccountLoginOutcome.Success)
                    {
                        var verification = result.SuccessfulModel;
                        if (verification != null)
                        {
                            AuthenticationTicketInformation? session = AuthenticationTicketInformation.TryCreate(
                                MessagePackSerializer.Serialize(verification.AuthenticationTicket),
                                App.Current().ActiveTarget.GetState().Keys
                                );
                            // Derive may return null. Then success stays false and the outcome
                            // switch below finds no case for Success, so no message is shown.
                            if (session != null)
                            {
                                // A pending verification with a query id gets the new session
                                // handed back to that query; otherwise the session is added to the
                                // activity tracker.
                                if (this.ViewModel.LoginVerification?.GetQueryId() is long queryId)
                                {
                                    App.Current().ReleaseSession(queryId, session);
                                }
                                else
                                {
                                    AuthenticationTicketData acct = session.Data;
                                    App.Current().GetActivityTracker().AddSession(
                                        new EndpointInfo2(new AccountStatusModel(acct.Account.Email, acct.Account.ID, verification.AccountName),
                                            acct.AccountUser == null ? null : new UserInfo(acct.AccountUser.Email, acct.AccountUser.ID), requiresTotp, session.BytesRepresentation),
                                        verification.AccountNeutralIdentifier
                                        );
                                }
                                success = true;
                                // Marks the pending query as answered, so TearDown does not
                                // release it a second time with a null session.
                                IsViewModelDirty = true;
                                this.SignInSucceeded?.Invoke();
                            }
                        }
                    }

                    if (!success)
                    {
                        switch (result.Outcome)
                        {
                            case DirectoryAccountLoginOutcome.ErrorNeedsAccountDiscriminant:
                                if (showMessages)
                                {
                                    MessageBoxHelper.Show(window, "Email ambiguous. Please select your discriminator.", "Error", MessageBoxButton.OK, MessageBoxImage.Information);
                                }
                                alternatives = result.OutcomeExtraModel.AccountNeutralIdentifiers;
                                hasAlternatives = true;
                                break;
                            case DirectoryAccountLoginOutcome.ErrorTwoFactorAuthRequired:
                                hasTotp = true;
                                if (showMessages)
                                {
                                    MessageBoxHelper.Show(window, "Login requires two factor authentication, but login code is not available.", "Error", MessageBoxButton.OK, MessageBoxImage.Information);
                                }
                                break;
                            case DirectoryAccountLoginOutcome.ErrorAuthFailure:
                                if (showMessages)
                                {
                                    MessageBoxHelper.Show(window, "Login failure.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                                }
                                break;
                            case DirectoryAccountLoginOutcome.ErrorAccountNotActivated:
                                if (showMessages)
                                {
                                    var resetView = new ResetPasswordRequestView();
                                    // The message is shown first, and the reset window opens after
                                    // it, owned by this window and prefilled with the typed email.
                                    MessageBoxHelper.Show(window, "Login requires a password change with stronger password.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                                    resetView.Owner = Window.GetWindow(this);
                                    resetView.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                                    resetView.ViewModel.Email = this.ViewModel.Email;
                                    // The reset window closes itself only on Sent or
                                    // RequestNotSent. Any other result leaves it open.
                                    resetView.ViewModel.WhenDoneAction = o => { if (o == WhenDoneResult.Sent || o == WhenDoneResult.RequestNotSent) { resetView.Close(); } };
                                    resetView.Show();
                                }
                                break;
                        }
                    }

                    outcome = result.Outcome;
                }
                finally
                {
                    if (success)
                    {
                        this.SignInFinished();
                    }
                    else
                    {
                        if (hasTotp)
                        {
                            // Records the email and discriminator pair that triggered the prompt.
                            // hideTotpIfChanged hides the code field once that pair changes.
                            this.ViewModel.FusedForRequiresTwoFactorAuth = this.ViewModel.FusedEmailDiscriminator;
                            this.ViewModel.RequiresTwoFactorAuth = true;
                        }
                        if (hasAlternatives && alternatives != null)
                        {
                            // Remembers which email produced the ambiguity.
                            // hideDiscriminatorIfChanged hides the choice when the email is
                            // edited.
                            this.ViewModel.EmailForRequiresDiscriminator = this.ViewModel.Email;
                            this.ViewModel.RequiresDiscriminator = true;
                            // Each alternative is labeled with the display name of a tracked
                            // session that has the same discriminator, or null if there is none.
                            this.ViewModel.AvailableLoginAlternatives = alternatives
                                .Select(d => new IdentifiedLabel(d, email, FindAccountDisplayName(d)))
                                .ToArray();
                        }
                    }
                }

                // The callback is cleared before it is invoked, so it fires once. A later attempt
                // with no new callback shows message boxes again.
                var callback = this.postAction;
                if (callback != null)
                {
                    this.postAction = null;
                    callback(outcome);
                }
            }
        }

        internal void SetLoginService(IObvilinDirectoryService<NodeIdentity, CertificateKeyProvider> a)
        {
            loginService = a;
        }

        private void onPasteTotp(object sender, DataObjectPastingEventArgs e)
        {
            // Reformatting applies only when the caret is at the start with nothing selected. Any
            // other paste passes through unchanged.
            if (this.twoFactorCodeBox.SelectionStart == 0 && this.twoFactorCodeBox.SelectionLength == 0 &&
                e.SourceDataObject.GetData(e.FormatToApply) is string t)
            {
                t = t.Trim();
                // The text must be exactly six digits after trimming, so "123456" becomes "123
                // 456". Any other text is pasted as it is.
                var match = Regex.Match(t, @"^(?<before>\d\d\d)(?<after>\d\d\d)$");
                if (match.Success)
                {
                    var x = $"{match.Groups["before"].Value} {match.Groups["after"].Value}";
                    var dataObject = new DataObject(DataFormats.Text, x);
                    e.DataObject = dataObject;
                }
            }
        }

        public void TearDown()
        {
            var locked = this.ViewModel.LoginVerification;
            // A pending verification that this view did not complete is released with a null
            // session when the view closes.
            if (locked != null && !IsViewModelDirty)
            {
                App.Current().ReleaseSession(locked.GetQueryId(), null);
            }
            this.hostBehavior.TearDown();
        }

        private void hideTotpIfChanged(string fused)
        {
            // The prompt is hidden whenever the combined value differs from the one recorded when
            // the prompt was raised, including when none was recorded.
            if (fused != this.ViewModel.FusedForRequiresTwoFactorAuth)
            {
                this.ViewModel.RequiresTwoFactorAuth = false;
            }
        }

        private void hideDiscriminatorIfChanged(string email)
        {
            if (email != this.ViewModel.EmailForRequiresDiscriminator)
            {
                this.ViewModel.RequiresDiscriminator = false;
            }
        }

        private void onLoginClick(RoutedEventArgs _)
        {
            this.ViewModel.CauseValidation();
        }

        internal static string? FindAccountDisplayName(string alternative)
        {
            return App.Current().GetActivityTracker().GetSessions().Value.Values
                .FirstOrDefault(s => s.GetEndpoint().Record.Id.ToString() == alternative)?.GetEndpoint().Record.Status;
        }

        private static Visibility ToTwoFactorVisibility(bool visible)
        {
            return visible ? Visibility.Visible : Visibility.Collapsed;
        }

        private static Visibility ToDiscriminatorVisibility(bool visible)
        {
            return visible ? Visibility.Visible : Visibility.Collapsed;
        }

        private static Visibility ToAlternativeVisibility(bool visible)
        {
            return visible ? Visibility.Visible : Visibility.Collapsed;
        }

        private static object ToLoginVerificationText(LoginVerificationInfo? verification)
        {
            // With no verification, the label text is empty; the matching visibility converter
            // also collapses it.
            if (verification == null)
            {
                return string.Empty;
            }
            // The account name is placed between two table strings.
            return StringTable.Lookup(-274404589) + verification.GetAccountName() + StringTable.Lookup(-274404599);
        }

        private static Visibility ToLoginVerificationVisibility(LoginVerificationInfo? verification)
        {
            return verification != null ? Visibility.Visible : Visibility.Collapsed;
        }

        private static ValidationStatus? ValidateEmail(bool _, TextBox box, LoginAccountViewModel.ValidationFailure? failure)
        {
            // A null failure yields no status, so nothing is shown.
            if (failure is not { } f)
            {
                return null;
            }
            (string, bool) status;
            switch (f)
            {
                case LoginAccountViewModel.ValidationFailure.Invalid:
                    status = (StringTable.Lookup(-274404549), false);
                    break;
                case LoginAccountViewModel.ValidationFailure.LongerThanMax:
                    status = (StringTable.Lookup(-274404513), false);
                    break;
                case LoginAccountViewModel.ValidationFailure.Empty:
                    // Empty is the only failure paired with true; every other failure is paired
                    // with false.
                    status = (StringTable.Lookup(-274404507), true);
                    break;
                default:
                    // Failures without their own text fall back to a generic string followed by
                    // the enum name.
                    status = (StringTable.Lookup(-274358661) + f.ToString(), false);
                    break;
            }
            return status;
        }

        private static ValidationStatus? ValidatePassword(bool _, PasswordBox box, LoginAccountViewModel.ValidationFailure? failure)
        {
            if (failure is not { } f)
            {
                return null;
            }
            (string, bool) status;
            switch (f)
            {
                case LoginAccountViewModel.ValidationFailure.ShorterThanMin:
                    status = (StringTable.Lookup(-274404458), false);
                    break;
                case LoginAccountViewModel.ValidationFailure.LongerThanMax:
                    status = (StringTable.Lookup(-274404422), false);
                    break;
                case LoginAccountViewModel.ValidationFailure.Empty:
                    status = (StringTable.Lookup(-274404507), true);
                    break;
                default:
                    status = (StringTable.Lookup(-274358661) + f.ToString(), false);
                    break;
            }
            return status;
        }

        private static ValidationStatus? ValidateAlternative(bool _, ComboBox box, LoginAccountViewModel.ValidationFailure? failure)
        {
            if (failure is not { } f)
            {
                return null;
            }
            (string, bool) status;
            if (f == LoginAccountViewModel.ValidationFailure.Empty)
            {
                status = (StringTable.Lookup(-274404507), true);
            }
            else
            {
                status = (StringTable.Lookup(-274358661) + f.ToString(), false);
            }
            return status;
        }

        private static ValidationStatus? ValidateTwoFactor(bool _, MaskedTextBox box, LoginAccountViewModel.ValidationFailure? failure)
        {
            if (failure is not { } f)
            {
                return null;
            }
            (string, bool) status;
            switch (f)
            {
                case LoginAccountViewModel.ValidationFailure.Empty:
                    status = (StringTable.Lookup(-274404507), true);
                    break;
                case LoginAccountViewModel.ValidationFailure.Invalid:
                    status = (StringTable.Lookup(-274404416), false);
                    break;
                default:
                    status = (StringTable.Lookup(-274358661) + f.ToString(), false);
                    break;
            }
            return status;
        }

        private static IObservable<RoutedEventArgs> GetFocusEvents(Control control)
        {
            return control.Events().GotFocus.Concat(control.Events().LostFocus);
        }
    }
}
