/*
 * Settings panel for the e-mail recipients of six kinds of notification, with buttons to send a
 * test message or an on-demand daily or weekly report. Stored settings are read through the
 * universe's repository factory into a view model, and ShowReportSettings copies it into the text
 * boxes. Focus handlers and ValidateAll run ShowValidationStatus, which marks a box red or
 * rewrites it as a clean address list. Every send clears SendingAllowed first, and a callback or
 * dispatcher call sets it back once the mail finishes or fails. MissingSMTP tells the view when
 * the SMTP host, port or sender is not configured.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using Obvilin.Client.Core;
using System.Net.Mail;
using System.Text.RegularExpressions;

namespace Obvilin.Client.Wpf.UserControls
{
	/// <summary>
	/// Interaction logic for ucReports.xaml
	/// </summary>
	public partial class ucReports : SettingsControlWithUniverse
	{
		/// <summary>
		/// Marker put in a text box's Tag while the code itself rewrites the text;
		/// txtBoxMail_LostFocus sees it and skips validation during that assignment.
		/// </summary>
		private const string settingNormalizedTextValueInternally = nameof(settingNormalizedTextValueInternally);
		// some kind of VM
		private ReportSettingsViewModel _reportSettings = null;

		// backgrunds for errors
		private readonly System.Windows.Media.Brush _okTextBoxColor = new SolidColorBrush(Colors.White);
		/// <summary>
		/// Light red background for a box whose non-empty text holds no address the pattern
		/// accepts.
		/// </summary>
		private readonly System.Windows.Media.Brush _errorTextBoxColor = new SolidColorBrush(Color.FromRgb(255, 220, 220));

		/// <summary>
		/// Set by SetUniverse; the save, send and reload paths all read settings through it, so it
		/// must be assigned before any of them runs.
		/// </summary>
		private Universe _universe;

		public ucReports()
		{
			InitializeComponent();

			SendingAllowed = true;
		}

		/// <summary>
		/// True when UpdateIsMissing finds the SMTP host blank, the port zero or below, or the
		/// sender address blank.
		/// </summary>
		public static readonly DependencyProperty MissingSMTPProperty = DependencyProperty.Register(nameof(MissingSMTP), typeof(bool), typeof(ucReports), new UIPropertyMetadata(false));

		private void SetLayout()
		{
			// reload error background
			txtBoxLic.Background = _okTextBoxColor;
			// All six boxes are reset together, so error marks left from earlier edits disappear
			// whenever stored values are loaded again.
			txtBoxStartStop.Background = _okTextBoxColor;
			txtBoxRuleAdded.Background = _okTextBoxColor;
			txtBoxRuleRemoved.Background = _okTextBoxColor;
			txtBoxDaily.Background = _okTextBoxColor;
			txtBoxWeekly.Background = _okTextBoxColor;


		}

		public bool MissingSMTP
		{
			get { return (bool)GetValue(MissingSMTPProperty); }
			set { SetValue(MissingSMTPProperty, value); }
		}

		private void ShowReportSettings()
		{
			txtBoxLic.Text = _reportSettings.LicInfoMail;
			txtBoxStartStop.Text = _reportSettings.StartStopMail;
			txtBoxRuleAdded.Text = _reportSettings.AddRuleMail;
			txtBoxRuleRemoved.Text = _reportSettings.RemoveRuleMail;
			txtBoxDaily.Text = _reportSettings.DailyMail;
			txtBoxWeekly.Text = _reportSettings.WeeklyMail;

			// Runs after the texts are set, so freshly loaded values never keep a red background
			// from the previous edit.
			SetLayout();
		}

		private void btnSendLicMail_Click(object sender, RoutedEventArgs e)
		{
			// The second argument is the line placed under the fixed test heading in the body,
			// naming which notification the box is for.
			SendTestEmail(txtBoxLic.Text.Trim(), "cięto - przy zakupie licencji");
		}

		private void btnSendStopMail_Click(object sender, RoutedEventArgs e)
		{
			SendTestEmail(txtBoxStartStop.Text.Trim(), "cięto - przy wyłączaniu programu");
		}

		private void btnSendAddRuleMail_Click(object sender, RoutedEventArgs e)
		{
			SendTestEmail(txtBoxRuleAdded.Text.Trim(), "cięto - przy nowej regule blokującej");
		}

		private void btnSendRemoveRuleMail_Click(object sender, RoutedEventArgs e)
		{
			SendTestEmail(txtBoxRuleRemoved.Text.Trim(), "cięto - przy usuwaniu reguły blokującej");
		}

		private void btnSendDayReport_Click(object sender, RoutedEventArgs e)
		{
			string email = txtBoxDaily.Text.Trim();
			if (String.IsNullOrEmpty(email))
			{
				ShowEmptyMailError();
				return;
			}

			// Yes gives CurrentPeriod and No gives LastPeriod; the choice is captured here on the
			// UI thread before the background task starts.
			MessageBoxResult wykonacPomimo = MessageBox.Show(SettingsWindow, "<< Czy za jednym razem wysłać wszystkie raporty - także za tydzień i miesiąc? >>", "Obvilin", MessageBoxButton.YesNo);
			var forcePeriod = wykonacPomimo == MessageBoxResult.Yes ? ReportManager.ForceSendingMode.CurrentPeriod : ReportManager.ForceSendingMode.LastPeriod;

			// Sending stays blocked until the background work ends, also when building or sending
			// throws (the failure is shown). If no report is built, the dispatcher call below is
			// the only thing that re-enables it.
			SendingAllowed = false;
			System.Threading.Tasks.Task.Factory.StartNew(() =>
			{
				try
				{
					var reportBuilder = new ReportManager();
					// A null report is not sent, and only the dispatcher call below then restores
					// SendingAllowed.
					var report = reportBuilder.CreateDailyReport(_universe, email, forcePeriod);
					if (report != null)
					{
						SendReport(report);
					}
				}
				catch (Exception exception)
				{
					// Building and sending run on a pool thread, so the error box must be shown
					// through the control's dispatcher.
					WpfHelpers.InvokeIfRequired(this, () => MessageBox.Show("Wysyłanie niestety nie powiodło się. Sprawdź błędy wyświetlone poniżej i w razie wątpliwości wyślij je na adres: <wsparcie-techniczne@obvilin.com>." + Environment.NewLine + Environment.NewLine + exception.ToString(), "Obvilin", MessageBoxButton.OK, MessageBoxImage.Error));
				}

				WpfHelpers.InvokeIfRequired(this, () =>
				{
					// sending limit
					SendingAllowed = true;
				}, System.Windows.Threading.DispatcherPriority.Background);
			});
		}

		private void btnSendWeekReport_Click(object sender, RoutedEventArgs e)
		{
			string email = txtBoxWeekly.Text.Trim();
			if (String.IsNullOrEmpty(email))
			{
				ShowEmptyMailError();
				return;
			}

			MessageBoxResult wykonacPomimo = MessageBox.Show(SettingsWindow, "<< Czy za jednym razem wysłać wszystkie raporty - także za tydzień i miesiąc? >>", "Obvilin", MessageBoxButton.YesNo);
			var forcePeriod = wykonacPomimo == MessageBoxResult.Yes ? ReportManager.ForceSendingMode.CurrentPeriod : ReportManager.ForceSendingMode.LastPeriod;

			SendingAllowed = false;
			System.Threading.Tasks.Task.Factory.StartNew(() =>
			{
				try
				{
					var reportBuilder = new ReportManager();
					// Same flow as the daily report, but the report is built by the weekly method.
					var report = reportBuilder.CreateWeeklyReport(_universe, email, forcePeriod);
					if (report != null)
					{
						SendReport(report);
					}
				}
				catch (Exception exception)
				{
					WpfHelpers.InvokeIfRequired(this, () => MessageBox.Show("Wysyłanie niestety nie powiodło się. Sprawdź błędy wyświetlone poniżej i w razie wątpliwości wyślij je na adres: <wsparcie-techniczne@obvilin.com>." + Environment.NewLine + Environment.NewLine + exception.ToString(), "Obvilin", MessageBoxButton.OK, MessageBoxImage.Error));
				}

				WpfHelpers.InvokeIfRequired(this, () =>
				{
					// sending limit
					SendingAllowed = true;
				}, System.Windows.Threading.DispatcherPriority.Background);
			});
		}

		private void btnCancel_Click(object sender, RoutedEventArgs e)
		{
			// Reloads the boxes from the view model read at the last load or save, which throws
			// away unsaved edits and clears error colours.
			ShowReportSettings();
		}

		private void btnSave_Click(object sender, RoutedEventArgs e)
		{
			var mailLic = txtBoxLic.Text.Trim();
			var mailDaily = txtBoxDaily.Text.Trim();
			var mailRuleAdded = txtBoxRuleAdded.Text.Trim();
			var mailRuleRemoved = txtBoxRuleRemoved.Text.Trim();
			var mailWeekly = txtBoxWeekly.Text.Trim();
			var mailStartStop = txtBoxStartStop.Text.Trim();

			// Every box is checked, and empty boxes count as valid, so the warning only appears
			// when a non-empty box has no acceptable address; the user may still choose to save.
			if (!ValidateAll())
			{
				var validationSolution = MessageBox.Show("Dealerze, u Ciebie adres e-mail źle wpisany lub wcale go nie widzę. Mogę to tak zostawić? W zasadzie powinny być podane wszystkie adresy, pod którymi masz dostęp do wiadomości tekstowych.",
					"?????????????", MessageBoxButton.YesNo, MessageBoxImage.Warning);
				if (validationSolution == System.Windows.MessageBoxResult.No)
				{
					return;
				}
			}

			var settings = new Core.Settings(_universe.RepositoryFactory);
			settings.SendAddRuleTo = mailRuleAdded;
			settings.SendRemoveRuleTo = mailRuleRemoved;
			settings.SendStartStopTo = mailStartStop;
			settings.SendWeeklyReportTo = mailWeekly;
			settings.SendDailyReportTo = mailDaily;
			settings.SendLicenseInfoTo = mailLic;

			// Tells other listeners that settings changed, after all six recipient values have
			// been assigned.
			_universe.ServiceEventsPublisher.SendEvent(new DatabaseChangeServiceEvent("Settings"));
			WpfHelpers.ShowSavedMsgBox();

			// Forces a new view model read from the store, so the boxes show what was stored and
			// the SMTP flag is recomputed.
			UpdateIsMissing(true);
		}

		private void txtBoxMail_LostFocus(object sender, RoutedEventArgs e)
		{
			var txtBox = sender as TextBox;
			// Empty boxes are left alone, so leaving an unfilled field never turns it red.
			if (txtBox == null || String.IsNullOrWhiteSpace(txtBox.Text))
				return;

			if (txtBox.Tag as string == settingNormalizedTextValueInternally)
				return;

			ShowValidationStatus(txtBox);
		}

		private void txtBoxMail_GotFocus(object sender, RoutedEventArgs e)
		{
			var txtBox = sender as TextBox;
			if (txtBox == null || String.IsNullOrWhiteSpace(txtBox.Text))
				return;

			// Clears a red mark while the user edits; the next focus loss validates again.
			txtBox.Background = _okTextBoxColor;
		}

		private bool ValidateAll()
		{
			int errors = 0;

			// Each call is made separately rather than stopping at the first failure, so every
			// invalid box gets its red background in one pass.
			errors += !ShowValidationStatus(txtBoxLic) ? 1 : 0;
			errors += !ShowValidationStatus(txtBoxStartStop) ? 1 : 0;
			errors += !ShowValidationStatus(txtBoxRuleAdded) ? 1 : 0;
			errors += !ShowValidationStatus(txtBoxRuleRemoved) ? 1 : 0;
			errors += !ShowValidationStatus(txtBoxDaily) ? 1 : 0;
			errors += !ShowValidationStatus(txtBoxWeekly) ? 1 : 0;

			return errors == 0;
		}

		private bool ShowValidationStatus(TextBox txtBox)
		{
			// current status
			var curInput = txtBox.Text;

			// Returns true for blank input, false when no address is found, and otherwise true
			// after normalizing the box.
			var cleanInput = curInput.Trim();

			// regular empty field - do not display any kind of status messages
			if (String.IsNullOrEmpty(cleanInput))
				return true;

			// standarize input
			cleanInput = cleanInput.Replace(';', ',');

			// show validated or not
			var emails = ValidatedEmailAddresses(cleanInput);
			if (!emails.Any())
			{
				// Addresses are not extracted one by one here: a single bad piece only turns the
				// box red when the whole text yields no address at all.
				txtBox.Background = _errorTextBoxColor;
				return false;
			}

			// successful validation - normalize filed and return

			// local update - may trigger a textchange
			var validInput = String.Join(", ", emails);
			if (curInput != validInput)
			{
				// The marker is removed right after the assignment, so later focus changes
				// validate as usual.
				txtBox.Tag = settingNormalizedTextValueInternally;
				txtBox.Text = validInput;
				txtBox.Tag = null;
			}

			return true;
		}

		private string[] ValidatedEmailAddresses(string input)
		{
			// remove spaces before and after
			string s = input.Trim();

			// anchor words
			var matches = Regex.Matches(s.Trim(';', ',').Trim(), @"(?<=\s+|^)(?<email>([^@]+)@(([a-zA-Z0-9\-_]+\.)+)[a-zA-Z]{2,})(?=[\s,;]|$)", RegexOptions.IgnoreCase).OfType<Match>().ToArray();
			var emailSet = new List<string>();

			foreach (var match in matches)
			{
				// Takes the captured values of each match's successful groups only; a group that
				// did not match adds nothing.
				var possibleEmails = new Group[] { match.Groups["email"], match.Groups["email_skipdoubled"] }.Where(gr => gr.Success).SelectMany(gr => gr.Captures.Cast<Capture>()).Select(c => c.Value);
				foreach (var email in possibleEmails)
				{
					if (emailSet.Contains(email, StringComparer.InvariantCultureIgnoreCase))
						continue;

					emailSet.Add(email);
				}
			}

			string[] result = emailSet.ToArray();

			return result;
		}

		public bool SendingAllowed
		{
			get { return (bool)GetValue(SendingAllowedProperty); }
			set { SetValue(SendingAllowedProperty, value); }
		}
		/// <summary>
		/// Bound by the view to enable the send buttons; false while any test or report mail is in
		/// flight.
		/// </summary>
		public static readonly DependencyProperty SendingAllowedProperty = DependencyProperty.Register(nameof(SendingAllowed), typeof(bool), typeof(ucReports), new UIPropertyMetadata(true));

		private void SendTestEmail(string toAddress, string body, System.Windows.Controls.Button buttonToDisable = null)
		{
			// Only an empty address is rejected here; the text is passed on without running it
			// through the address pattern.
			if (String.IsNullOrEmpty(toAddress))
			{
				ShowEmptyMailError();
				return;
			}

			SendingAllowed = false;

			body = "To jest test wiadomości od Obvilin wysłanej przy: " + Environment.NewLine + body;
			// Example subject: "Obvilin test z DOMAIN\PC", built from the current user's domain
			// and the machine name.
			var subject = "Obvilin test z " + Environment.UserDomainName + "\\" + Environment.MachineName;

			var smtp = ReadMailSettingsFromSettings();
			var mail = new TestMail(toAddress, subject, body);

			// The result callback receives null on success or the exception on failure, and
			// re-enables sending in both cases.
			MailTestSender.Send(smtp, mail, this.Dispatcher, exception =>
			{
				if (exception == null)
				{
					MessageBox.Show("Zachłysnęło się z radości! Wiadomość popłynęła dalej!", "Ciecio poinformowany", MessageBoxButton.OK, MessageBoxImage.Information);
				}
				else
				{
					MessageBox.Show("Wysyłanie niestety nie powiodło się. Sprawdź błędy wyświetlone poniżej i w razie wątpliwości wyślij je na adres: <wsparcie-techniczne@obvilin.com>." + Environment.NewLine + Environment.NewLine + exception.ToString(), "Obvilin", MessageBoxButton.OK, MessageBoxImage.Error);
				}

				SendingAllowed = true;
			});
		}

		private MailSettings ReadMailSettingsFromSettings()
		{
			var settings = new Core.Settings(_universe.RepositoryFactory);

			// SMTP values are read fresh on every send, so changes made on the SMTP page apply
			// without reloading this panel.
			var smtp = new MailSettings(settings.SMTPPort, settings.SMTPHost, settings.SMTPUseSSL, settings.SMTPUseSSLMethod, settings.SMTPUsername, settings.GetDecryptedSMTPPassword(), settings.SMTPSenderAddress);
			return smtp;
		}

		private void SendReport(ReportManager.Report report)
		{
			var smtp = ReadMailSettingsFromSettings();

			var subject = report.MailMessage.Subject;
			var body = report.MailMessage.Body;

			string toAddress = report.MailMessage.To.ToString();
			var attachment = report.CSVReportAsAttachment;
			// The report's CSV attachment is wrapped for the sender only when one exists;
			// otherwise the mail goes out without an attachment.
			var mail = new TestMail(toAddress, subject, body, attachment == null ? null : new RemotableMailAttachment(attachment));

			MailTestSender.Send(smtp, mail, this.Dispatcher, exception =>
			{
				if (exception == null)
				{
					MessageBox.Show("Zachłysnęło się z radości! Wiadomość popłynęła dalej!", "Ciecio poinformowany", MessageBoxButton.OK, MessageBoxImage.Information);
				}
				else
				{
					MessageBox.Show("Wysyłanie niestety nie powiodło się. Sprawdź błędy wyświetlone poniżej i w razie wątpliwości wyślij je na adres: <wsparcie-techniczne@obvilin.com>." + Environment.NewLine + Environment.NewLine + exception.ToString(), "Obvilin", MessageBoxButton.OK, MessageBoxImage.Error);
				}

				// This callback is what re-enables sending after a report built in the background
				// has been sent.
				SendingAllowed = true;
			});
		}

		private void ShowEmptyMailError()
		{
			MessageBox.Show("Byś mogła coś dostać - musisz wpisać chociaż jeden adres e-mail.", "Obvilin", MessageBoxButton.OK, MessageBoxImage.Error);
		}

		internal override void SetUniverse(Universe universe)
		{
			_universe = universe;
			// Computes the SMTP flag and, on the first call, loads the recipient boxes.
			UpdateIsMissing();
		}

		public override void WillShow()
		{
			base.WillShow();

			// update missing
			UpdateIsMissing();
		}

		private void UpdateIsMissing(bool forceReload = false)
		{
			// may be the settings edited from another place
			var settings = new Core.Settings(_universe.RepositoryFactory);

			bool missingSmtp = false;
			if (String.IsNullOrWhiteSpace(settings.SMTPHost) || settings.SMTPPort <= 0 || String.IsNullOrWhiteSpace(settings.SMTPSenderAddress))
			{
				missingSmtp = true;
			}
			MissingSMTP = missingSmtp;

			// The boxes are reloaded only the first time or when forced, so showing the panel
			// again keeps unsaved edits while the SMTP flag still updates.
			if (_reportSettings == null || forceReload)
			{
				_reportSettings = new ReportSettingsViewModel(settings);
				ShowReportSettings();
			}
		}

		private void btnGotoSMTP_Click(object sender, RoutedEventArgs e)
		{
			// Switches the settings window to the SMTP page, where the values checked by
			// UpdateIsMissing are entered.
			this.SettingsWindow.ShowFeature(SettingsFeatureToShow.SMTPSettings);
		}
	}
}
