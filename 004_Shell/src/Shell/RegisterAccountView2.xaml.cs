#nullable enable

namespace Shell {
    using ReactiveUI;
    using System;
    using System.ComponentModel;
    using System.Reactive.Disposables;
    using System.Reactive.Linq;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using Obvilin.Backend.Client;
    using Obvilin.Console.Common;


    /// <summary>
    /// RegisterAccountView2
    /// </summary>
    public sealed partial class RegisterAccountView2 : global::RegisterAccountViewBase, IControlBinding<Obvilin.Console.Windows.Controls.RegisterAccountViewModel.ValidationField, Obvilin.Console.Windows.Controls.RegisterAccountViewModel.ValidationError2>, ICriteriaView {

        private Window? ownerWindow;

        private Action registrationStarted;

        private Action loginCompleted;

        private Action<DirectoryAccountCreateOutcome?>? resultHandler;

        /// <summary>
        /// Code-behind for the sign-up panel. In design mode the constructor stops after
        /// InitializeComponent, so no view model, submitter or focus tracking exists there.
        /// </summary>
        public RegisterAccountView2() {
            {
                Action<bool> act;

                IDisposable? busyTracking = null;

                this.InitializeComponent();

                if (DesignerProperties.GetIsInDesignMode(this)) return;

                this.viewBinder.Attach(this.rootGrid, null, false);

                var lst = (new Control[] { emailTextBox, nameTextBox, confirmEmailTextBox, passwordBox, confirmPasswordBox });

                base.ViewModel = new Obvilin.Console.Windows.Controls.RegisterAccountViewModel();
                base.ViewModel.Submitter = async () => await this.SubmitRegistrationAsync();

                // The tracking handle lives in the closure and is shared by all five inputs. Focus
                // turns tracking on and losing focus disposes it, which gives at most one live
                // handle at a time.
                act = (isFocused) => {
                    if (isFocused) {
                        busyTracking = this.viewBinder.TrackItem($"", default(TrackingKind), null);
                    }
                    else {
                        busyTracking?.Dispose();
                        busyTracking = null;
                    }
                };

                // The subscriptions are disposed with the activation scope, so they are recreated
                // each time the view activates.
                this.WhenActivated(cd => {
                    foreach (var item in lst) {
                        // Concat subscribes to LostFocus only after GotFocus completes. The
                        // handler therefore reads IsFocused from the control and does not rely on
                        // which event fired.
                        item.Events().GotFocus
                            .Concat(item.Events().LostFocus)
                            .Subscribe(args => act((bool)item.GetValue(UIElement.IsFocusedProperty))
                            )
                        .DisposeWith(cd);
                    }
                });
            }
        }

        /// <summary>
        /// The client is built fresh on each call, using two platform values as a StringPair and a
        /// NullLogger, so nothing from this request is logged. A null response becomes a null
        /// outcome and is not thrown as an error.
        /// </summary>
        private async Task<DirectoryAccountCreateOutcome?> SubmitRegistrationAsync() {
            DirectoryAccountCreateResponseModel? response = await new ObvilinRealAccountService(new JsonHttpTransport(), new StringPair(App.Current().GetPlatform().DirectoryServer, App.Current().GetPlatform().DirectoryServer), Microsoft.Extensions.Logging.Abstractions.NullLogger.Instance).RegisterAccount(new DirectoryAccountCreateRequestModel(this.ViewModel.Email, this.ViewModel.Password, this.ViewModel.Name));
            return response == null ? default(DirectoryAccountCreateOutcome?) : response.Outcome;
        }

        private void HandleRegistrationResult(DirectoryAccountCreateOutcome? outcome) {
            {
                // A pending handler set by SetSubmitHandler is used once and cleared before it
                // runs. Only that one result goes to it, and it replaces all the dialogs below.
                var tmp = this.resultHandler;
                if (tmp != default) {
                    this.resultHandler = default;
                    tmp(outcome);
                    return;
                }

                // A null outcome means no payload came back from the service. It gets a generic
                // message and no confirmation window.
                if (!outcome.HasValue) {
                    MessageBoxHelper.Show(null, StringTable.Lookup(-274402703));
                    return;
                }

                switch (outcome.Value) {
                    case DirectoryAccountCreateOutcome.Success: {
                        MessageBoxHelper.Show(null, $"{StringTable.Lookup(-274402688)}{this.ViewModel.Email}{StringTable.Lookup(-274384676)}");

                        // The confirmation window is owned by OwnerWindow when it is set.
                        // Otherwise it uses the owner of the window that hosts this view, and that
                        // may be null.
                        RegistrationConfirmationWindow? wnd = new RegistrationConfirmationWindow() {
                            Owner = (((null == this.OwnerWindow) ? (Window.GetWindow(this)?.Owner) : this.OwnerWindow)),
                            WindowStartupLocation = WindowStartupLocation.CenterOwner
                        };

                        wnd.ViewModel.Email = this.ViewModel.Email;
                        var email = this.ViewModel.Email;
                        var password = this.ViewModel.Password;
                        var provider = (App.Current().GetActivityTracker().GetPendingSignUps());
                        // The invite is created with an expiry two days after the current UTC
                        // time. For example, a sign-up at 10:00 UTC on one day expires at 10:00
                        // UTC two days later.
                        var invite = (provider.Add(email, password, (DateTime.UtcNow) + (TimeSpan.FromDays(2))));

                        // RegistrationStarted is invoked with no null check. The delegate must be
                        // assigned before a successful registration reaches this point.
                        this.RegistrationStarted();
                        wnd.ViewModel.WhenDoneAction = choice => {
                            if ((choice == CompletionResult.ChangePassword) || (choice == CompletionResult.ContinueKeyholderSetup)) {
                                wnd.Close();

                                // The invite is passed back to the same provider only when the
                                // user picks ChangePassword or ContinueKeyholderSetup. Any other
                                // choice leaves the confirmation window open and calls nothing on
                                // the provider.
                                provider.Remove(invite);

                                LoginAccountView? loginView = new LoginAccountView();

                                // The sign-in window gets an owner only when OwnerWindow is set,
                                // with no fallback like the one used for the confirmation window.
                                if ((null != this.OwnerWindow)) {
                                    loginView.Owner = this.OwnerWindow;
                                }

                                // LoginCompleted is handed on as it stands. The sign-in window
                                // receives whatever delegate the host assigned, including null.
                                loginView.SetCloseAction(this.LoginCompleted);
                                loginView.SetCommandMap(App.Current().GetDirectoryClient());
                                loginView.Show();

                                // The form reset is queued on the dispatcher after a 35 ms delay,
                                // so it runs after Show and after the Email and Password
                                // assignments below have already executed.
                                _ = this.Dispatcher.BeginInvoke(new Func<Task>(async () => {
                                    await Task.Delay(TimeSpan.FromMilliseconds(35));
                                    loginView.ResetForm();
                                }))
                                ;

                                loginView.ViewModel.Email = email;
                                loginView.ViewModel.Password = password;
                            }
                        };

                        wnd.Show();
                    }
                        break;

                    case DirectoryAccountCreateOutcome.ErrorPasswordStrength: {
                        MessageBoxHelper.Show(null, $"{StringTable.Lookup(-274428643)}");
                    }
                        break;

                    case DirectoryAccountCreateOutcome.ErrorEmailConflict: {
                        MessageBoxHelper.Show(null, $"{StringTable.Lookup(-274428586)}");
                    }
                        break;

                    case DirectoryAccountCreateOutcome.ErrorEmailValidation: {
                        MessageBoxHelper.Show(null, $"{this.ViewModel.Email}{StringTable.Lookup(-274428492)}");
                    }
                        break;

                    case DirectoryAccountCreateOutcome.ErrorParameterLength: {
                        MessageBoxHelper.Show(null, $"{StringTable.Lookup(-274428432)}");
                    }
                        break;

                    // Any enum value not listed here throws, so a new DirectoryAccountCreateOutcome member
                    // needs a case of its own.
                    default: {
                        throw new ArgumentOutOfRangeException();
                    }
                }
            }
        }

        private void OnLoginHyperlinkClick(object sender, RoutedEventArgs e) {
            {
                ExternalLauncher.TryOpenUrl($"{StringTable.Lookup(-274428897)}", false);
            }
        }

        public Window? OwnerWindow {
            get {
                return this.ownerWindow;
            }
            set {
                this.ownerWindow = value;
            }
        }

        public Action RegistrationStarted {
            get {
                return this.registrationStarted;
            }
            set {
                this.registrationStarted = value;
            }
        }

        public Action LoginCompleted {
            get {
                return this.loginCompleted;
            }
            set {
                this.loginCompleted = value;
            }
        }

        /// <summary>
        /// The handler is stored before the submit button is invoked. This way the result of that
        /// submission reaches the handler and not the default dialogs.
        /// </summary>
        public void SetSubmitHandler(Action<DirectoryAccountCreateOutcome?> handler) {
            {
                this.resultHandler = handler;

                ButtonExtensions.InvokeIfEnabled(submitButton);
            }
        }

        public void TearDown() {
            {
                viewBinder.TearDown();
            }
        }

        private void OnValidationRequested(RoutedEventArgs e) {
            base.ViewModel.CauseValidation();
        }

        /// <summary>
        /// The Validate*Box methods map a field error to the message shown. A null error means the
        /// field is valid and shows nothing. Only Empty carries true in the tuple, and unknown
        /// errors add their enum name to a generic prefix.
        /// </summary>
        private static StyledText? ValidateNameBox(bool active, TextBox textBox, Obvilin.Console.Windows.Controls.RegisterAccountViewModel.ValidationError2? error) {
            if (!error.HasValue) {
                return null;
            }

            (string, bool) status;
            switch (error.Value) {
                case Obvilin.Console.Windows.Controls.RegisterAccountViewModel.ValidationError2.Empty:
                    status = (StringTable.Lookup(-274404507), true);
                    break;
                case Obvilin.Console.Windows.Controls.RegisterAccountViewModel.ValidationError2.LongerThanMax:
                    status = (StringTable.Lookup(-274404513), false);
                    break;
                default:
                    status = (StringTable.Lookup(-274358661) + error.Value.ToString(), false);
                    break;
            }

            return (StyledText)status;
        }

        private static StyledText? ValidateEmailBox(bool active, TextBox textBox, Obvilin.Console.Windows.Controls.RegisterAccountViewModel.ValidationError2? error) {
            if (!error.HasValue) {
                return null;
            }

            (string, bool) status;
            switch (error.Value) {
                case Obvilin.Console.Windows.Controls.RegisterAccountViewModel.ValidationError2.Invalid:
                    status = (StringTable.Lookup(-274404549), false);
                    break;
                case Obvilin.Console.Windows.Controls.RegisterAccountViewModel.ValidationError2.DoesNotMatch:
                    status = (StringTable.Lookup(-274402788), false);
                    break;
                case Obvilin.Console.Windows.Controls.RegisterAccountViewModel.ValidationError2.LongerThanMax:
                    status = (StringTable.Lookup(-274404513), false);
                    break;
                case Obvilin.Console.Windows.Controls.RegisterAccountViewModel.ValidationError2.Empty:
                    status = (StringTable.Lookup(-274404507), true);
                    break;
                default:
                    status = (StringTable.Lookup(-274358661) + error.Value.ToString(), false);
                    break;
            }

            return (StyledText)status;
        }

        private static StyledText? ValidatePasswordBox(bool active, PasswordBox passwordBox, Obvilin.Console.Windows.Controls.RegisterAccountViewModel.ValidationError2? error) {
            if (!error.HasValue) {
                return null;
            }

            (string, bool) status;
            switch (error.Value) {
                case Obvilin.Console.Windows.Controls.RegisterAccountViewModel.ValidationError2.ShorterThanMin:
                    status = (StringTable.Lookup(-274404458), false);
                    break;
                case Obvilin.Console.Windows.Controls.RegisterAccountViewModel.ValidationError2.DoesNotMatch:
                    status = (StringTable.Lookup(-274402759), false);
                    break;
                case Obvilin.Console.Windows.Controls.RegisterAccountViewModel.ValidationError2.LongerThanMax:
                    status = (StringTable.Lookup(-274404422), false);
                    break;
                case Obvilin.Console.Windows.Controls.RegisterAccountViewModel.ValidationError2.Empty:
                    status = (StringTable.Lookup(-274404507), true);
                    break;
                default:
                    status = (StringTable.Lookup(-274358661) + error.Value.ToString(), false);
                    break;
            }

            return (StyledText)status;
        }
    }
}
