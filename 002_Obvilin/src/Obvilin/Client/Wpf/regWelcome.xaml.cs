using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Input;
using Obvilin.Client.Core;
using Obvilin.Client.LocalDatabase;
using Obvilin.Common.BackendTypes;
using Obvilin.BackendTypes;
using Obvilin.Shared.Wpf;

namespace Obvilin.Client.Wpf
{
	/// <summary>
	///Sequence:
	/// 1. Show the initial window.
	/// 2. The user may create an account (from no account) in the form window that is shown. If so, the OnOKToStart event will fire at reg-completion.
	/// 2a. An email may be a report that is sent to user in special cases. Then, the app will have a Report which will update this page. OnOKToStart event won't fire.
	/// 3. The user may paste in a license key until the local data is utilized. If so, the OnOKToStart event will fire when valid.
	/// </summary>
	public partial class regWelcome : Window
	{
		private Universe _universe;

		private bool _okToStart = false;

		//pre-filling license key to help users.
		private Guid? _licenseKeyToPrefill;
		private string _errorLicKeyFormat = StringResolver.GetString(2036318010);
		private string _errorLicKeyMissing = StringResolver.GetString(2036318072);

		private static readonly TimeSpan _checkForFailureInterval = TimeSpan.FromSeconds(25);
		/// <summary>
		/// Static, so the count is shared by every instance of this window; it is reset only when a
		/// running check is disabled.
		/// </summary>
		private static int _checkForFailureTimesTriggered = 0;
		private static readonly TimeSpan _giveUpCheckingForFailureAfter = TimeSpan.FromMinutes(20);
		/// <summary>
		/// Rounds up so the checks cover the full give-up window: 20 minutes / 25 seconds = 48
		/// ticks exactly; any remainder adds one more tick.
		/// </summary>
		private static readonly int _checkForFailureMaxTimesTriggered = (int)Math.Ceiling((double)_giveUpCheckingForFailureAfter.Ticks / _checkForFailureInterval.Ticks);
		private string _checkForFailureEmailAddress = null;
		private IObservable<long> _checkForEmailDeliveryTimer;
		private IDisposable _checkForEmailDeliveryTimerDisposable;

		//stuff for telling localDbInitWindow that user successfully entered license key here.
		public event EventHandler<LicenseKeyEventArgs> OnOKToStart;
		public event EventHandler OnAbort;

		public regWelcome()
		{
			WindowStartupLocation = WindowStartupLocation.CenterScreen;
			InitializeComponent(); //From the .xaml

			progressBarActivating.Visibility = System.Windows.Visibility.Collapsed;

			// The application exits when its main window closes, not when this window closes.
			Application.Current.ShutdownMode = ShutdownMode.OnMainWindowClose;

			this.SetObvilinIcon();

			SetLayout();
		}

		public void SetUniverse(Universe universe)
		{
			_universe = universe;
		}

		private void SetLayout()
		{
			labelError.Visibility = System.Windows.Visibility.Hidden;
		}

		#region custom events

		private void _OnOKToStart(LicenseKeyEventArgs e)
		{
			var handler = OnOKToStart;
			if (handler != null) handler(this, e);
		}

		private void _OnAbort(EventArgs e)
		{
			var handler = OnAbort;
			if (handler != null) handler(this, e);
		}

		#endregion

		private bool LocalLicenseFoundAndIsOK()
		{
			var regClient = new ObvilinLicense(_universe);
			//Get or create the local license
			Tuple<LocalLicenseStatus, License> result = regClient.CheckLocalLicense(_universe.RepositoryFactory.Invoke());

			// Counts as found only if the state is Ok and the last stored status is not
			// NoValidLicense.
			if ((result.Item1 == LocalLicenseStatus.LicenseFoundAndOK) && (result.Item2.LastStatus
				!= LicenseStatus_v1.NoValidLicense.ToString()))
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Stops polling so no timer tick reaches a closed window.
			DisableCheckForDeliveryFailure();

			// Closing the window without a valid license counts as an abort.
			if (!_okToStart) _OnAbort(EventArgs.Empty);
		}

		#region Failure message box

		private void ShowErrorMsg(string errorMsg)
		{
			labelError.Content = errorMsg;
			labelError.Visibility = System.Windows.Visibility.Visible;
			textBoxLicKeyInput.Focus();
		}

		#endregion

		private void buttonActivateLicKey_Click(object sender, RoutedEventArgs e)
		{
			LocalLicenseFoundAndIsOK();

			string licKeyStr = textBoxLicKeyInput.Text.Trim();
			// An empty key and a key that is not a Guid get different messages; both stop before
			// anything is locked or contacted.
			if (string.IsNullOrEmpty(licKeyStr))
			{
				ShowErrorMsg(_errorLicKeyMissing);
				return;
			}

			Guid licenseKey;
			if (!Guid.TryParse(licKeyStr, out licenseKey))
			{
				ShowErrorMsg(_errorLicKeyFormat);
				return;
			}

			ActivatingChanged(ongoing: true);
			// Activation runs off the UI thread so the window stays responsive; the controls are
			// locked first so a second activation cannot start meanwhile.
			Task.Factory.StartNew(() =>
			{
				var activateLicenseTask = Task.Factory.StartNew(() =>
				{
					//This is closed after task so the main window app thread may utilize the database.
					using (ObvilinLocalDBContext dbContext = _universe.RepositoryFactory.Invoke())
					{
						var regClient = new ObvilinLicense(_universe);
						return regClient.ValidateAccountLicenseKeyAndEstablishNewLicense(dbContext, licenseKey);
					}
				});

				//Then check for valid state within the UI thread
				activateLicenseTask.ContinueWith(t =>
					{
						// If activation threw, t.Result rethrows here on the worker thread and the
						// dispatcher call is never made, so the controls stay locked.
						var status = t.Result;

						// update UI on UI thread
						Dispatcher.BeginInvoke(new Action(delegate()
						{
							switch (status)
							{
								case ServerLicenseStatus.ValidLicense:
									// Set before Close so Window_Closing does not raise OnAbort
									// for a successful activation.
									_okToStart = true;
									_OnOKToStart(new LicenseKeyEventArgs(licenseKey));
									Close();
									break;

								case ServerLicenseStatus.NoContactWithServer:
									ActivatingChanged(ongoing: false);
									MessageBox.Show(StringResolver.GetString(2036251223));
									break;

								case ServerLicenseStatus.InvalidLicense:
									ActivatingChanged(ongoing: false);
									MessageBox.Show(StringResolver.GetString(2036251276));
									break;

								case ServerLicenseStatus.LicenseExpired:
									ActivatingChanged(ongoing: false);
									MessageBox.Show(StringResolver.GetString(2036251387));
									break;

								// Any status not listed throws on the UI thread.
								default:
									throw new ArgumentOutOfRangeException();
							}
						}));
					});
			});
		}

		private void ActivatingChanged(bool ongoing)
		{
			textBoxLicKeyInput.IsReadOnly = ongoing;
			buttonActivateLicKey.IsEnabled = !ongoing;
			buttonCreateAccount.IsEnabled = !ongoing;
			labelLostKey.IsEnabled = !ongoing;
			progressBarActivating.Visibility = ongoing ? System.Windows.Visibility.Visible :
				System.Windows.Visibility.Collapsed;
		}

		private void buttonCreateAccount_Click(object sender, RoutedEventArgs e)
		{
			Action showRegistrationWindow = () =>
			{
				//Here, we actually create an account.
				var regForm = new regRegisterNewAccountWPF();
				regForm.SetUniverse(_universe);
				// A completed registration starts polling the backend for delivery problems to
				// that address.
				regForm.WhenRegisteredWithEmailAddress(
						emailAddress => SetCheckForDeliveryFailureEmailAddress(emailAddress));
				//So the form is shown over the welcome window.
				regForm.Owner = this;

				//so this window can be disabled while the register form is shown
				regForm.ShowDialog();
			};

			var settings = new Settings(_universe.RepositoryFactory);

			// An earlier registration on this machine is confirmed in a warning window first,
			// which runs the registration form only as its continue action.
			if (settings.HasRegistered)
			{
				//verifiera registration, sen show reg-formulär om allt ok
				var warningWindow = new regVerifyDuplicateRegistration();
				warningWindow.ContinueAction = showRegistrationWindow;
				warningWindow.Owner = this;
				warningWindow.ShowDialog();
			}
			else
			{
				showRegistrationWindow();
			}
		}

		private void DisableCheckForDeliveryFailure()
		{
			if (_checkForEmailDeliveryTimerDisposable != null)
			{
				_checkForEmailDeliveryTimerDisposable.Dispose();
				_checkForFailureTimesTriggered = 0;
				// Cleared so a later call does not dispose the subscription a second time.
				_checkForEmailDeliveryTimerDisposable = null; //so the it does not try to contact it again on window close.
				_checkForEmailDeliveryTimer = null;
			}
		}

		private void SetCheckForDeliveryFailureEmailAddress
			(string emailAddress)
		{
			_checkForFailureEmailAddress = emailAddress;
			// Only one check runs at a time; a new address stops the old timer and restarts the
			// count from zero.
			DisableCheckForDeliveryFailure();

			_checkForEmailDeliveryTimer =
			Observable.Timer(_checkForFailureInterval, _checkForFailureInterval);

			// Declared before the subscription so the tick handler can dispose its own
			// subscription once the maximum count is reached.
			IDisposable thisSubscription = null;
			thisSubscription = _checkForEmailDeliveryTimer
				.ObserveOn(SynchronizationContext.Current)
				.Subscribe(tick =>
				{
					_checkForFailureTimesTriggered++;
					DoCheckForDeliveryFailure(_checkForFailureEmailAddress);
					if (_checkForFailureTimesTriggered >= _checkForFailureMaxTimesTriggered
						&& thisSubscription != null)
					{
						thisSubscription.Dispose();
						thisSubscription = null;
					}
				});
			_checkForEmailDeliveryTimerDisposable = thisSubscription;
		}

		private void DoCheckForDeliveryFailure(string checkForFailureEmailAddress)
		{
			var email = new AccountCheckForEmailDeliveryProblemsJson_v1();
			email.Email = checkForFailureEmailAddress;

			Task<CheckForEmailDeliveryProblemsResult_v1> checkForProblemsTask =
				Requests.Account.CheckForEmailDeliveryProblems_v1(_universe.ServerCommunication.ServerEndpoint, email);

			// Runs only on success, so t.Result here never rethrows a backend error.
			checkForProblemsTask.ContinueWith(t =>
			{
				base.Dispatcher.BeginInvoke((Action)delegate
				{
					CheckForEmailDeliveryProblemsResult_v1 actual = t.Result;
					if (actual.Report != null)
					{
						ReceivedDeliveryReport(actual.Report);
					}
				});
			}, TaskContinuationOptions.OnlyOnRanToCompletion);

			// Marks any fault as observed, so a failed check is dropped quietly and the timer
			// simply tries again on the next tick.
			checkForProblemsTask.ContinueWith(t =>
			{
				if (t.Exception != null)
				{
					t.Exception.Handle(x => true);
				}
			}, TaskContinuationOptions.OnlyOnFaulted);
		}

		private void labelLostKey_MouseUp(object sender, MouseButtonEventArgs e)
		{
			var existingAccountForm = new regExistingAccountWPF();
			existingAccountForm.SetUniverse(_universe);
			existingAccountForm.WhenReport(report =>
			{
				if (report != null)
				{
					ReceivedDeliveryReport(report);
				}
			});
			// With no report yet for this address, polling starts so a later report is still
			// shown.
			existingAccountForm.WhenNoReportEmail(emailAddress =>
				SetCheckForDeliveryFailureEmailAddress(emailAddress));
			existingAccountForm.Owner = this;
			existingAccountForm.ShowDialog();
		}

		private EmailDeliveryProblemsReport_v1 _knownReport = null;
		private void ReceivedDeliveryReport(EmailDeliveryProblemsReport_v1 report)
		{
			var oldReport = _knownReport;
			_knownReport = report;
			buttonViewDeliveryProblem.Visibility = System.Windows.Visibility.Visible;

			// A report with the same generation time as the one already shown is treated as
			// unchanged, so repeated timer ticks do not open a new window each time.
			if ((oldReport != null) && (_knownReport.ReportGeneratedUtc
				== oldReport.ReportGeneratedUtc))
			{ } //No change - do nothing (= avoid filling up screen with windows).
			else
			{
				// Polling stops once a new report arrives, since the report is what the checks
				// were waiting for.
				DisableCheckForDeliveryFailure();
				ShowDeliveryProblem(); //So we don't miss the report.
			}
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			// A prefilled key is activated at once through the button's automation peer, as if the
			// user had clicked it.
			if (_licenseKeyToPrefill.HasValue)
			{
				textBoxLicKeyInput.Text = _licenseKeyToPrefill.Value.ToString();
				Action<Button> clickButton = button =>
				{
					var peer = UIElementAutomationPeer.CreatePeerForElement(button);
					var invokeProv =
						peer.GetPattern(PatternInterface.Invoke) as IInvokeProvider;
					if (invokeProv == null) return;
					invokeProv.Invoke();
				};
				labelError.Content = StringResolver.GetString(2036318117);
				clickButton(buttonActivateLicKey);
			}
		}

		public void SetLicenseConditions(Guid? licenseKeyToPrefill, bool licenseNeededToBeReset)
		{
			// A null key leaves any earlier prefill in place.
			if (licenseKeyToPrefill.HasValue)
			{
				_licenseKeyToPrefill = licenseKeyToPrefill;
			}
			if (licenseNeededToBeReset)
			{
				labelEnterKey.Content = StringResolver.GetString(2036318149);
			}
		}

		private void buttonViewDeliveryProblem_Click(object sender, RoutedEventArgs e)
		{
			ShowDeliveryProblem();
		}

		private void ShowDeliveryProblem()
		{
			var showReport = new regEmailDeliveryProblem();
			showReport.SetReport(_knownReport);
			// Shown modeless, so the welcome window stays usable while the report is open.
			showReport.Show();
		}

		/// <summary>
		/// Stuff for the localDBInitWindow.
		/// </summary>
		public class LicenseKeyEventArgs : EventArgs
		{
			private Guid _licenseKey;
			public LicenseKeyEventArgs(Guid licenseKey)
			{
				_licenseKey = licenseKey;
			}
			public Guid LicenseKey
			{
				get { return this._licenseKey; }
			}
		}
	}
}
