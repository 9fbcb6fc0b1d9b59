#nullable enable
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Obvilin.BlipData.Common;
using Obvilin.Service.Shared;
using Obvilin.Console.Common.Connections;
using Obvilin.BlipData.ObvilinService.Client;

namespace Obvilin.Console.Windows.Controls
{
    /// <summary>
    /// The recipients of the service's report and notification mails: one address list per kind,
    /// loaded from the service's settings, saved, tested and used for send-report-now requests
    /// through the view's delegates.
    /// </summary>
    public sealed class ReportRecipientsViewModel : ReactiveObject
    {
        public enum ReportKind
        {
            Daily,
            Weekly
        }

        private ReportRecipients current = ReportRecipients.CreateBlankSlate();

        public ReportRecipientsViewModel(ICurrentValue<DependencyHub> sessions, ICurrentValue<AvailableObvilinService> selection, ICurrentValue<IServiceConfigurationConnection> messages, ICurrentValue<IObservable<BlipReportSentResponseMessageFromService>> sentResponses, Lifetime context, DetailsViewModel logger)
        {
            var settings = sessions.AsObservable()
                .Where(hub => hub?.GetRoot() != null)
                .Select(hub => hub.GetRoot().Configuration.Settings);

            settings.Select(s => s.SMTPSettings.AsObservable().Select(smtp => smtp?.Host != null)).Switch()
                .ObserveOn(RxApp.MainThreadScheduler)
                .ToPropertyEx(this, x => x.SMTPIsConfigured);

            // Each value the service reports replaces the fields and ends the save that led to it.
            context.DisposeAtEnd(settings.Select(s => (IObservable<ReportRecipients>)s.ReportRecipient).Switch()
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(recipients =>
                {
                    current = recipients ?? ReportRecipients.CreateBlankSlate();
                    SavingOperation?.Dispose();
                    SavingOperation = null;
                    RevertToCurrent();
                }));

            // A report-sent reply releases the send-now button its job ID blocked.
            context.DisposeAtEnd(sentResponses.AsObservable().Select(responses => responses ?? Observable.Never<BlipReportSentResponseMessageFromService>()).Switch()
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(response =>
                {
                    if (DailyReportSendBlockedByJobID == response.JobID)
                    {
                        DailyReportSendBlockedByJobID = null;
                    }
                    if (WeeklyReportSendBlockedByJobID == response.JobID)
                    {
                        WeeklyReportSendBlockedByJobID = null;
                    }
                }));

            this.WhenAnyValue(x => x.ReportLicenseInfo, x => x.ReportStartStop, x => x.ReportBlockAdd, x => x.ReportBlockRemove, x => x.ReportDailyReport, x => x.ReportWeeklyReport,
                    (licenseInfo, startStop, blockAdd, blockRemove, dailyReport, weeklyReport) =>
                        new[] { licenseInfo, startStop, blockAdd, blockRemove, dailyReport, weeklyReport }.All(e => string.IsNullOrWhiteSpace(e) || EmailIsPresentAndValid(e))
                            ? new ContactRecord(licenseInfo!, startStop!, blockAdd!, blockRemove!, dailyReport!, weeklyReport!, Guid.Empty)
                            : null)
                .ToPropertyEx(this, x => x.EnteredSettingsIfAllValid);

            SendTestMailCommand = ReactiveCommand.CreateFromTask<StringPair3>(recipient => TestMailSender!(recipient));
            SendReportMailCommand = ReactiveCommand.CreateFromTask<ReportKind>(kind => ReportMailSender!(kind));
            SaveCommand = ReactiveCommand.CreateFromTask<ContactRecord?>(record => Saver!(record!),
                this.WhenAnyValue(x => x.EnteredSettingsIfAllValid).Select(record => record != null));
        }

        [ObservableAsProperty]
        public bool SMTPIsConfigured { get; }

        [Reactive]
        public string? ReportLicenseInfo { get; set; }

        [Reactive]
        public string? ReportStartStop { get; set; }

        [Reactive]
        public string? ReportBlockAdd { get; set; }

        [Reactive]
        public string? ReportBlockRemove { get; set; }

        [Reactive]
        public string? ReportDailyReport { get; set; }

        [Reactive]
        public string? ReportWeeklyReport { get; set; }

        [Reactive]
        public Guid? DailyReportSendBlockedByJobID { get; set; }

        [Reactive]
        public Guid? WeeklyReportSendBlockedByJobID { get; set; }

        /// <summary>
        /// The entered recipients when every one is blank or valid, else null.
        /// </summary>
        [ObservableAsProperty]
        public ContactRecord? EnteredSettingsIfAllValid { get; }

        public TrackingHandle? SavingOperation { get; set; }

        public Func<StringPair3, Task>? TestMailSender { get; set; }

        public Func<ContactRecord, Task>? Saver { get; set; }

        public Func<ReportKind, Task>? ReportMailSender { get; set; }

        public ReactiveCommand<StringPair3, Unit> SendTestMailCommand { get; }

        public ReactiveCommand<ReportKind, Unit> SendReportMailCommand { get; }

        public ReactiveCommand<ContactRecord?, Unit> SaveCommand { get; }

        /// <summary>
        /// Puts the service's current recipients back into the fields.
        /// </summary>
        public void RevertToCurrent()
        {
            ReportLicenseInfo = current.LicenseInfo;
            ReportStartStop = current.StartStopInfo;
            ReportBlockAdd = current.BlockAdd;
            ReportBlockRemove = current.BlockRemove;
            ReportDailyReport = current.DailyReport;
            ReportWeeklyReport = current.WeeklyReport;
        }

        /// <summary>
        /// True when the text names at least one address and every address in it (separated by
        /// commas or semicolons) looks like an e-mail address.
        /// </summary>
        public static bool EmailIsPresentAndValid(string? recipients)
        {
            var addresses = (recipients ?? string.Empty).Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            return addresses.Length > 0 && addresses.All(EmailValidator.EmailAddressLooksActual);
        }
    }
}
