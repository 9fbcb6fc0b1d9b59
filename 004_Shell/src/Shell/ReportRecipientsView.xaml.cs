/*
 * Code-behind for the report recipients settings view, which forwards the user's actions to a
 * background service as fire-and-forget messages. On each activation it hands three delegates to
 * the view model (saving, test mail and send-report-now) and binds the SMTP state, the six
 * recipient text boxes, their validity and the in-progress job ids to the controls. Each delegate
 * reads the current service connection when it is called, sends one message only if that
 * connection is non-null, and returns an already completed task. SetDialogService must be called
 * before the Cancel button is used, since that handler navigates through it.
 */
using System;
using System.Reactive.Disposables;
using System.Windows;
using Obvilin.Service.Shared;
using Obvilin.Console.Windows.Controls;
using ReactiveUI;
using System.Threading.Tasks;
using Obvilin.Console.Common.Connections;

namespace Shell
{
    /// <summary>
    /// Interaction logic for ReportRecipientsView.xaml
    /// </summary>
    public sealed partial class ReportRecipientsView : ReactiveViewBase3
    {
        /// <summary>
        /// Set only through SetDialogService and used only by the Cancel handler to navigate away.
        /// </summary>
        private DetailsViewModel dialogService;

        public Lifetime ServiceHost { get; set; }

        /// <summary>
        /// Read afresh by every send method; a null Value means no connection, and in that case the
        /// method sends nothing and returns normally.
        /// </summary>
        public ICurrentValue<IServiceConfigurationConnection> ServiceClient { get; set; }

        public ReportRecipientsView()
        {
            // Must run first: it assigns the named XAML elements such as layoutGrid that the next
            // line uses.
            InitializeComponent();

            // Attaches resources to the layout root; the same resources object later creates the
            // tracked item for a save operation.
            resources.Attach(layoutGrid, null, false);

            // SetupReactiveBindings runs on every activation, and the bindings it creates are
            // disposed with the supplied CompositeDisposable on deactivation.
            this.WhenActivated(SetupReactiveBindings);
        }

        public void SetDialogService(DetailsViewModel service)
        {
            dialogService = service;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Navigates away by a string-table key without sending anything to the service;
            // dialogService must already be set.
            dialogService.NavigateTo(StringTable.Lookup(-274349088));
        }

        private void RevertButton_Click(object sender, RoutedEventArgs e)
        {
            // Only the view model is touched here; no message goes to the service.
            ViewModel.RevertToCurrent();
        }

        /// <summary>
        /// Installed as ViewModel.Saver; the save button's command parameter is bound to
        /// EnteredSettingsIfAllValid, so the record arriving here comes from that property.
        /// </summary>
        private Task SaveChangesToServerInternalAsync(ContactRecord recipientSettings)
        {
            var serviceClient = ServiceClient.Value;

            if (serviceClient != null)
            {
                // The tracked item is created only when a connection exists and is stored before
                // the message goes out, so the view model holds it while the save is pending.
                ViewModel.SavingOperation = resources.TrackItem(StringTable.Lookup(-274428082), TrackingKind.Default, null);

                // The six record fields are passed positionally in this order; the call is not
                // awaited and no reply is handled here.
                serviceClient.SendMessage(new BlipSetReportRecipientsMessageToService(
                    recipientSettings.GetTitle(),
                    recipientSettings.GetGivenName(),
                    recipientSettings.GetFamilyName(),
                    recipientSettings.GetStreet(),
                    recipientSettings.GetCity(),
                    recipientSettings.GetPostalCode()
                    ));
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Installed as ViewModel.TestMailSender; each test button's command parameter pairs the
        /// email from its text box with a fixed string-table value.
        /// </summary>
        private Task SendTestMailInternalAsync(StringPair3 testMailRecipient)
        {
            var serviceClient = ServiceClient.Value;

            if (serviceClient != null)
            {
                serviceClient.SendMessage(new BlipSendTestMailMessageToService(testMailRecipient.GetFirst(), testMailRecipient.GetSecond()));
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Installed as ViewModel.ReportMailSender and reached from the two radio buttons, whose
        /// parameters are the fixed ReportKind values. It picks the recipient and report type for
        /// the kind, asks the user, and then sends at most one message.
        /// </summary>
        private Task SendReportMailInternalAsync(ReportRecipientsViewModel.ReportKind reportKind)
        {
            var serviceClient = ServiceClient.Value;

            if (serviceClient != null)
            {
                // Stays false unless the user answers Yes, so any answer other than Yes or Cancel
                // still sends the report but keeps the start time.
                var bypassStartTime = false;

                string recipient = null;

                // Stays null for a kind that is neither Daily nor Weekly, which makes the check
                // below skip sending.
                BlipReportType? reportType = null;

                if (reportKind == ReportRecipientsViewModel.ReportKind.Daily)
                {
                    recipient = ViewModel.ReportDailyReport;

                    reportType = BlipReportType.DailyReport;

                    // Cancel aborts; Yes also bypasses the start time; any other result sends
                    // without bypassing it.
                    var dailyAnswer = MessageBoxHelper.Ask("Send Daily Report now?", "Question",
                        "Would you like to send a Daily Report now, including license information and bypassing your Daily Report start time?",
                        StringTable.Lookup(-274428027), StringTable.Lookup(-274413991));

                    // Returning here sends no message and leaves the job ids untouched.
                    if (dailyAnswer == MessageBoxResult.Cancel)
                    {
                        return Task.CompletedTask;
                    }
                    else if (dailyAnswer == MessageBoxResult.Yes)
                    {
                        bypassStartTime = true;
                    }
                }

                // A separate if rather than else-if; the two kinds cannot both match, so at most
                // one dialog is shown.
                if (reportKind == ReportRecipientsViewModel.ReportKind.Weekly)
                {
                    recipient = ViewModel.ReportWeeklyReport;

                    reportType = BlipReportType.WeeklyReport;

                    var weeklyAnswer = MessageBoxHelper.Ask("Send Weekly Report now?", "Question",
                        "Would you like to send a Weekly Report now, including a Weekly Report on say you and your device's behavior in the last 7 days, bypassing your Weekly Report start time?",
                        StringTable.Lookup(-274427957), StringTable.Lookup(-274413991));

                    if (weeklyAnswer == MessageBoxResult.Cancel)
                    {
                        return Task.CompletedTask;
                    }
                    else if (weeklyAnswer == MessageBoxResult.Yes)
                    {
                        bypassStartTime = true;
                    }
                }

                // Checks the address read from the view model at this moment; an empty or invalid
                // address sends nothing, even after the user answered Yes or No.
                if (ReportRecipientsViewModel.EmailIsPresentAndValid(recipient) && reportType != null)
                {
                    var type = reportType.Value;

                    // A fresh Guid per send identifies this job in the view model properties set
                    // just below.
                    var jobId = Guid.NewGuid();

                    var message = new BlipSendReportNowMessageToService(type, jobId,
                        recipient, bypassStartTime);

                    if (type == BlipReportType.DailyReport)
                    {
                        // Set before the message is sent; a binding disables a border while this
                        // property has a value.
                        ViewModel.DailyReportSendBlockedByJobID = jobId;
                    }
                    else if (type == BlipReportType.WeeklyReport)
                    {
                        ViewModel.WeeklyReportSendBlockedByJobID = jobId;
                    }

                    // Sent once per call with the recipient, type, job id and bypass flag; nothing
                    // here clears the stored job id.
                    serviceClient.SendMessage(message);
                }
            }

            // Every path ends here or in an early return with an already completed task; all the
            // work above runs synchronously.
            return Task.CompletedTask;
        }

        // =========================================

        private void SetupReactiveBindings(CompositeDisposable disposables)
        {
            // The delegates are assigned before any command binding, so a command fired from a
            // bound button always finds them; they are assigned again on each activation.
            ViewModel.TestMailSender = SendTestMailInternalAsync;

            ViewModel.Saver = SaveChangesToServerInternalAsync;

            ViewModel.ReportMailSender = SendReportMailInternalAsync;

            // =========================

            // SMTP setting copies

            // SMTP is configured
            this.OneWayBind(ViewModel, vm => vm.SMTPIsConfigured, view => view.smtpNotConfiguredLabel.Visibility, value => value ? Visibility.Collapsed : Visibility.Visible).DisposeWith(disposables);

            // SMTP is configured
            this.OneWayBind(ViewModel, vm => vm.SMTPIsConfigured, view => view.cancelButton.Visibility, value => value ? Visibility.Collapsed : Visibility.Visible).DisposeWith(disposables);

            // SMTP is configured
            this.OneWayBind(ViewModel, vm => vm.SMTPIsConfigured, view => view.smtpConfiguredLabel.Visibility, value => value ? Visibility.Visible : Visibility.Collapsed).DisposeWith(disposables);

            // SMTP is configured
            this.OneWayBind(ViewModel, vm => vm.SMTPIsConfigured, view => view.recipientsPanel.IsEnabled).DisposeWith(disposables);

            // =========================

            // License info
            this.Bind(ViewModel, vm => vm.ReportLicenseInfo, view => view.licenseInfoBox.Text).DisposeWith(disposables);

            // Start/stop
            this.Bind(ViewModel, vm => vm.ReportStartStop, view => view.startStopBox.Text).DisposeWith(disposables);

            // Block add     
            this.Bind(ViewModel, vm => vm.ReportBlockAdd, view => view.blockAddBox.Text).DisposeWith(disposables);

            // Block remove     
            this.Bind(ViewModel, vm => vm.ReportBlockRemove, view => view.blockRemoveBox.Text).DisposeWith(disposables);

            // Daily report
            this.Bind(ViewModel, vm => vm.ReportDailyReport, view => view.dailyReportBox.Text).DisposeWith(disposables);

            // Weekly report
            this.Bind(ViewModel, vm => vm.ReportWeeklyReport, view => view.weeklyReportBox.Text).DisposeWith(disposables);

            // =========================

            // Email is not valid
            this.OneWayBind(ViewModel, vm => vm.ReportLicenseInfo, view => view.dailyBorder.IsEnabled, ReportRecipientsViewModel.EmailIsPresentAndValid).DisposeWith(disposables);

            // Email is not valid
            this.OneWayBind(ViewModel, vm => vm.ReportStartStop, view => view.startStopBorder.IsEnabled, ReportRecipientsViewModel.EmailIsPresentAndValid).DisposeWith(disposables);

            // Email is not valid
            this.OneWayBind(ViewModel, vm => vm.ReportBlockAdd, view => view.blockAddBorder.IsEnabled, ReportRecipientsViewModel.EmailIsPresentAndValid).DisposeWith(disposables);

            // Email is not valid
            this.OneWayBind(ViewModel, vm => vm.ReportBlockRemove, view => view.blockRemoveBorder.IsEnabled, ReportRecipientsViewModel.EmailIsPresentAndValid).DisposeWith(disposables);

            // Email is not valid
            this.OneWayBind(ViewModel, vm => vm.ReportDailyReport, view => view.dailyReportBorder.IsEnabled, ReportRecipientsViewModel.EmailIsPresentAndValid).DisposeWith(disposables);

            // Email is not valid
            this.OneWayBind(ViewModel, vm => vm.ReportWeeklyReport, view => view.weeklyReportBorder.IsEnabled, ReportRecipientsViewModel.EmailIsPresentAndValid).DisposeWith(disposables);

            // Report send in progress
            this.OneWayBind(ViewModel, vm => vm.DailyReportSendBlockedByJobID, view => view.weeklyBorder.IsEnabled, jobId => !jobId.HasValue).DisposeWith(disposables);

            // Report send in progress
            this.OneWayBind(ViewModel, vm => vm.WeeklyReportSendBlockedByJobID, view => view.weeklyRecipientBorder.IsEnabled, jobId => !jobId.HasValue).DisposeWith(disposables);

            // =========================

            // Send test mail command parameter
            this.OneWayBind(ViewModel, vm => vm.ReportLicenseInfo, view => view.dailySendButton.CommandParameter, email => new StringPair3(email, StringTable.Lookup(-274428764))).DisposeWith(disposables);

            // Send test mail command parameter
            this.OneWayBind(ViewModel, vm => vm.ReportStartStop, view => view.startStopButton.CommandParameter, email => new StringPair3(email, StringTable.Lookup(-274428728))).DisposeWith(disposables);

            // Send test mail command parameter
            this.OneWayBind(ViewModel, vm => vm.ReportBlockAdd, view => view.blockAddButton.CommandParameter, email => new StringPair3(email, StringTable.Lookup(-274428131))).DisposeWith(disposables);

            // Send test mail command parameter
            this.OneWayBind(ViewModel, vm => vm.ReportBlockRemove, view => view.blockRemoveButton.CommandParameter, email => new StringPair3(email, StringTable.Lookup(-274428121))).DisposeWith(disposables);

            // Plain assignments rather than bindings, because each radio button always stands for
            // the same report kind.
            dailyRadioButton.CommandParameter = ReportRecipientsViewModel.ReportKind.Daily;

            weeklyRadioButton.CommandParameter = ReportRecipientsViewModel.ReportKind.Weekly;

            // Settings to save
            this.OneWayBind(ViewModel, vm => vm.EnteredSettingsIfAllValid, view => view.saveButton.CommandParameter).DisposeWith(disposables);

            // =========================

            // Send test mail
            this.BindCommand(ViewModel, vm => vm.SendTestMailCommand, view => view.dailySendButton).DisposeWith(disposables);

            // Send test mail
            this.BindCommand(ViewModel, vm => vm.SendTestMailCommand, view => view.startStopButton).DisposeWith(disposables);

            // Send test mail
            this.BindCommand(ViewModel, vm => vm.SendTestMailCommand, view => view.blockAddButton).DisposeWith(disposables);

            // Send test mail
            this.BindCommand(ViewModel, vm => vm.SendTestMailCommand, view => view.blockRemoveButton).DisposeWith(disposables);

            // Send report now
            this.BindCommand(ViewModel, vm => vm.SendReportMailCommand, view => view.dailyRadioButton).DisposeWith(disposables);

            // Send report now
            this.BindCommand(ViewModel, vm => vm.SendReportMailCommand, view => view.weeklyRadioButton).DisposeWith(disposables);

            // =========================

            // Save changes
            this.BindCommand(ViewModel, vm => vm.SaveCommand, view => view.saveButton).DisposeWith(disposables);
        }
    }
}
