/*
 * Runs the detector host's service lifecycle and holds the small helpers that the controller's
 * other parts use. OnStart attaches the optional SMTP sender to the license gate, queues a start
 * report when start/stop recipients exist, enables the power stores, arms a 45-second refresh
 * timer and builds the BlockingSettingsService session. Cancelling the start token runs
 * Deactivate, which undoes that state. OnStop closes the shutdown guard and queues a matching stop
 * report. The nested helpers cover delegate caching, one-shot forwarding, exception logging,
 * version matching, text wrapping, upgrade-result polling and SMTP settings wiring.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Obvilin.BlipData.Common;
using Obvilin.Service.Shared;
using Obvilin.Service.Shared.BlipData;

internal sealed partial class BlipHostController : ConfiguredService
{
    public sealed partial class DetectorHost : ServiceBase
    {
        protected override void OnStart(in CancellationToken cancellationToken)
        {
            // The sender can be null. Then no reporter is attached and no start report is sent,
            // but the rest of startup still runs.
            SmtpReportSender sender = notifierSource.Value();
            if (sender != null)
            {
                // The license gate gets the sender whether or not any start/stop recipients are
                // set.
                licenseGate.AttachReporter(sender);
                if (sender.HasRecipients(ReportKind.StartStop))
                {
                    // The subject joins table strings with the user domain and machine name.
                    // OnStop builds the same text but with a different final table entry.
                    string subject = StringTable.GetPropertyName(-1584452837) + Environment.UserDomainName + StringTable.GetPropertyName(-1584576249) + Environment.MachineName + StringTable.GetPropertyName(-1584452868);
                    string body = subject + Environment.NewLine + StringTable.GetPropertyName(-1584452915);
                    // Unlike the stop report, this message gets no timeout.
                    sender.QueueReport(new NotificationMessage(ReportKind.StartStop, subject, body, null));
                    EventLogWriter.WriteEventLog(subject + Environment.NewLine + body, EventLogEntryType.Information, EventCodes.ServiceStarted);
                }
            }
            // The failure count resets on each start, so failures from an earlier run do not carry
            // over.
            isActive = true;
            failureCount = 0;
            powerControl.GetSecondaryStore().SetEnabled(true);
            powerControl.GetPrimaryStore().SetValue(0L);
            // The first tick comes 45 seconds after start and then every 45 seconds. Deactivate
            // stops the timer by passing InfiniteTimeSpan.
            refreshTimer.Change(TimeSpan.FromSeconds(45), TimeSpan.FromSeconds(45));
            logger.LogInformation(StringTable.GetPropertyName(-1584452955));
            // The null-conditional call logs null when the source holds no value, instead of
            // throwing.
            logger.LogInformation(StringTable.GetPropertyName(-1584453000), snapshotSource.Value()?.GetSessionId());
            logger.LogInformation(StringTable.GetPropertyName(-1584453026), reportSource.Value()?.GetDescription());
            logger.LogInformation(StringTable.GetPropertyName(-1584453112), versionSource.Value()?.GetSource().GetDescription());
            // If the token is already cancelled, Register runs Deactivate at once, before the
            // session below is built.
            cancellationToken.Register(Deactivate);
            // The session gets the same cancellation token, plus the current notifier value read a
            // second time.
            session = new BlockingSettingsService(cancellationToken, workQueue, hoster, shutdownGuard, changeTracker, reporter, storeOptions, nodeSource.AsObservable(), messageBus, reportSender, ipResolver, keyStore, loggerFactory.CreateLogger<BlockingSettingsService>(), notifierSource.Value(), licenseGate, timerPolicy, sessionFactory, clock, detectorSubject, observationSubject, loggerFactory, diagnostics);
            // The detector list source and the observation stream are handed over before Start is
            // called on the session.
            detectorList.SetSource(session.DetectorList);
            pendingObservations.OnNext(session.GetObservations());
            session.Start();
        }

        /// <summary>
        /// Returns the same stored stream field on every call, rather than building a new
        /// observable.
        /// </summary>
        public IObservable<IReadOnlyList<BlipObservationRecord>> GetObservations()
        {
            return observationStream;
        }

        /// <summary>
        /// Exposes detectorList's observable, whose source OnStart sets to the session's
        /// DetectorList.
        /// </summary>
        public StateObservable<IReadOnlyList<DetectorInfo>> Detectors
        {
            get
            {
                return detectorList.GetObservable();
            }
        }

        /// <summary>
        /// Holds null until OnStart has built the session.
        /// </summary>
        internal BlockingSettingsService Session
        {
            get
            {
                return session;
            }
        }

        protected override void OnStop()
        {
            // The guard is closed first, before any logging or report queuing in this method.
            shutdownGuard.Close();
            logger.LogInformation(StringTable.GetPropertyName(-1584452107));
            logger.LogInformation(StringTable.GetPropertyName(-1584453000), snapshotSource.Value()?.GetSessionId());
            logger.LogInformation(StringTable.GetPropertyName(-1584453026), reportSource.Value()?.GetDescription());
            logger.LogInformation(StringTable.GetPropertyName(-1584453112), versionSource.Value()?.GetSource().GetDescription());
            SmtpReportSender sender = notifierSource.Value();
            if (sender != null && sender.HasRecipients(ReportKind.StartStop))
            {
                string subject = StringTable.GetPropertyName(-1584452837) + Environment.UserDomainName + StringTable.GetPropertyName(-1584576249) + Environment.MachineName + StringTable.GetPropertyName(-1584452218);
                string body = subject + Environment.NewLine + StringTable.GetPropertyName(-1584452915);
                var message = new NotificationMessage(ReportKind.StartStop, subject, body, null);
                // The stop report gets a 5-second timeout, while the start report in OnStart has
                // none.
                message.StartTimeout(TimeSpan.FromSeconds(5));
                sender.QueueReport(message);
                EventLogWriter.WriteEventLog(subject + Environment.NewLine + body, EventLogEntryType.Information, EventCodes.ServiceStopped);
            }
        }

        protected override void OnNotified(string message)
        {
            logger.LogInformation(StringTable.GetPropertyName(-1584452244), message);
        }

        /// <summary>
        /// Returns true for any address that IPAddress.IsLoopback rejects.
        /// DelegateCache.IsNonLoopbackEntry uses it to filter records.
        /// </summary>
        internal static bool IsNonLoopback(IPAddress address)
        {
            return !IPAddress.IsLoopback(address);
        }

        /// <summary>
        /// Reverses the enabled state set in OnStart: inactive flag, secondary store disabled,
        /// primary value zeroed, timer stopped. It does not touch the session.
        /// </summary>
        private void Deactivate()
        {
            isActive = false;
            powerControl.GetSecondaryStore().SetEnabled(false);
            powerControl.GetPrimaryStore().SetValue(0L);
            refreshTimer.Change(Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
            logger.LogInformation(StringTable.GetPropertyName(-1584452237));
        }

        internal sealed partial class ObservationCollector
        {
            public BlipHostedKeyedCollection<LatestIPObservation, string> Observations;
            public DetectorHost Owner;

            /// <summary>
            /// Reads the database's latest per-IP observations and hands them to the keyed
            /// collection as a new dictionary.
            /// </summary>
            internal void Collect(BlockDatabase database)
            {
                IReadOnlyDictionary<string, (DateTime?, DateTime?, string)> latest = database.GetLatestObservationsByIp();
                // The selectors are created from the shared Instance on first use and cached in
                // static fields. The source keys are already unique dictionary keys, so
                // ToDictionary cannot hit a duplicate key.
                Observations.AddOrSetItems(latest.ToDictionary(
                    DelegateCache.KeySelector ?? (DelegateCache.KeySelector = DelegateCache.Instance.GetKey),
                    DelegateCache.ObservationSelector ?? (DelegateCache.ObservationSelector = DelegateCache.Instance.ToObservation)));
            }
        }

        /// <summary>
        /// Holds static delegate slots bound to the single Instance, so filters and selectors are
        /// allocated once. In this part only KeySelector and ObservationSelector are ever assigned.
        /// </summary>
        internal sealed class DelegateCache
        {
            public static Func<BlockDatabase, bool> ReportNotNullFilter;
            public static Func<KeyValuePair<string, (DateTime?, DateTime?, string)>, string> KeySelector;
            public static Func<KeyValuePair<string, (DateTime?, DateTime?, string)>, LatestIPObservation> ObservationSelector;
            public static Func<BlipObservationRecord, bool> ObservationNotNullFilter;
            public static Func<BlipObservationRecord, bool> FlaggedFilter;
            public static Func<BlipObservationRecord, string> AddressTextSelector;
            public static Func<BlipObservationRecord, bool> NotFlaggedFilter;
            public static Func<BlipObservationRecord, DateTime> TimeSelector;
            public static Func<BlipObservationRecord, bool> NonLoopbackFilter;
            public static Func<BlipObservationRecord, DateTime> TimeSelectorAlt;
            public static readonly DelegateCache Instance = new DelegateCache();

            internal bool IsPresent(BlockDatabase database)
            {
                return database != null;
            }

            internal string GetKey(KeyValuePair<string, (DateTime?, DateTime?, string)> entry)
            {
                return entry.Key;
            }

            internal LatestIPObservation ToObservation(KeyValuePair<string, (DateTime?, DateTime?, string)> entry)
            {
                // Tuple items map in order: the two nullable DateTimes, then the string, with the
                // dictionary key as the first argument.
                return new LatestIPObservation(entry.Key, entry.Value.Item1, entry.Value.Item2, entry.Value.Item3);
            }

            internal bool IsEntryPresent(BlipObservationRecord record)
            {
                return record != null;
            }

            internal bool IsNonLoopbackEntry(BlipObservationRecord record)
            {
                return IsNonLoopback(record.GetAddress());
            }

            internal string GetAddressText(BlipObservationRecord record)
            {
                return IpAddressConverter2.FormatAddress(record.GetAddress());
            }

            internal bool IsFlagged(BlipObservationRecord record)
            {
                // IsFlagged and IsNotFlagged are exact complements over record.IsActive().
                return record.IsActive();
            }

            internal DateTime GetTimestamp(BlipObservationRecord record)
            {
                return record.GetObservedAtUtc();
            }

            internal bool IsNotFlagged(BlipObservationRecord record)
            {
                return !record.IsActive();
            }

            internal DateTime GetTimestampAlt(BlipObservationRecord record)
            {
                // Same result as GetTimestamp; it exists as a separate method bound to
                // TimeSelectorAlt.
                return record.GetObservedAtUtc();
            }
        }
    }

    private sealed class ReportRunner
    {
        public ClientStateDatabase Config;
        public BlipHostController Host;

        /// <summary>
        /// Builds a Hoster root, copies in the configured blocking provider, connects a
        /// HosterSession and waits up to 10 seconds for a peer list. It prints the result and then
        /// ends the process.
        /// </summary>
        internal async Task RunHosterAsync()
        {
            var pending = new PendingResponseAwaiter();
            var cancellation = new CancellationTokenSource();
            var root = new Obvilin.BlipData.ObvilinService.Hoster.Root();
            root.Configuration.Settings.BlockingProvider.Update(Config.GetSession().GetBlockingProvider());
            var hoster = new HosterSession(root, Config, new ReportWriterFactory(root.Text), Host.loggerFactory.CreateLogger<HosterSession>(), Host.loggerFactory, Host.settingsStore, Host.cacheProvider, cancellation.Token);
            // The completion source is created before ConnectAsync so the SetResponse callback has
            // something to complete. RunContinuationsAsynchronously keeps the awaiting code from
            // running inline inside that callback.
            pending.completion = new TaskCompletionSource<PeerListMessage>(TaskCreationOptions.RunContinuationsAsynchronously);
            await hoster.ConnectAsync(pending.SetResponse, cancellation.Token);
            // WhenAny returns whichever task finished first. A reference comparison then picks the
            // branch. The 10-second delay is not cancelled when the response wins.
            if (await Task.WhenAny(pending.completion.Task, Task.Delay(TimeSpan.FromSeconds(10))) == pending.completion.Task)
            {
                // The task has already completed, so this await does not wait. If the task
                // faulted, it rethrows.
                var response = await pending.completion.Task;
                // A null response prints nothing but still exits with code 0.
                if (response != null)
                {
                    var discovery = hoster.GetPeerDiscovery();
                    Console.WriteLine(StringTable.GetPropertyName(-1584448207) + discovery.GetFriendlyName());
                    Console.WriteLine(StringTable.GetPropertyName(-1584448229) + discovery.GetDescription());
                    Console.WriteLine(StringTable.GetPropertyName(-1584448269) + discovery.GetCategory());
                    Console.WriteLine(string.Format("Upgraded test files ({0}):", response.GetAddresses().Count));
                    foreach (var record in response.GetAddresses())
                    {
                        Console.WriteLine(string.Format("    Mock at path {0} with content {1}.", record.GetAddress(), record.GetCreatedTicks()));
                    }
                }
                // Environment.Exit ends the whole process, so neither branch returns to its
                // caller.
                Environment.Exit(0);
            }
            else
            {
                Console.WriteLine("Test upgrade timed out!");
                // A timeout exits with code -1. The cancellation source created above is never
                // cancelled in this method.
                Environment.Exit(-1);
            }
        }
    }

    /// <summary>
    /// Relays values from one attached source at a time through a single Subject, so subscribers
    /// keep one stream across source changes.
    /// </summary>
    public sealed class ValueNotifier<T> where T : UnionMessage
    {
        private readonly Subject<T> subject;
        private readonly IObservable<T> stream;
        private readonly SerialDisposable subscription = new SerialDisposable();

        public ValueNotifier()
        {
            subject = new Subject<T>();
            // The stream is the subject itself, handed out typed only as IObservable.
            stream = subject;
        }

        public IObservable<T> GetStream()
        {
            return stream;
        }

        public void Attach(IObservable<T> source)
        {
            // Assigning to the SerialDisposable disposes the previous subscription. Calling Attach
            // again therefore replaces the old source rather than adding a second one.
            IDisposable handle = source.Subscribe(Forward);
            subscription.Disposable = handle;
        }

        public void Detach()
        {
            // Setting null disposes the current subscription. The subject is not completed, so
            // existing subscribers simply stop receiving values.
            subscription.Disposable = null;
        }

        private void Forward(T value)
        {
            subject.OnNext(value);
        }
    }

    [JsonObject]
    public sealed class JsonPayload
    {
        private string payload;

        [JsonProperty]
        public string Payload
        {
            get
            {
                return payload;
            }
            set
            {
                payload = value;
            }
        }
    }

    private sealed class ReportForwarder
    {
        public Action<BlipMessageFromService> Handler;
        public bool Forwarded;

        /// <summary>
        /// Only the first message is passed to Handler. Every later call returns without doing
        /// anything.
        /// </summary>
        internal void Forward(BlipReportSentResponseMessageFromService message)
        {
            if (Forwarded)
            {
                return;
            }
            // The flag is set before Handler runs, so a re-entrant call from inside Handler is
            // also ignored.
            Forwarded = true;
            Handler(message);
        }
    }

    private sealed class UnhandledErrorLogger
    {
        public ILogger Logger;

        internal void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject is typed as object. Values that are not Exceptions are skipped and
            // never logged.
            if (e.ExceptionObject is Exception exception)
            {
                LogExceptionTree(exception, StringTable.GetPropertyName(-1584451360), false, Logger);
            }
        }

        internal void OnFirstChanceException(object sender, FirstChanceExceptionEventArgs e)
        {
            // Uses a different table label than the unhandled path, and passes true rather than
            // false as the third argument.
            LogExceptionTree(e.Exception, StringTable.GetPropertyName(-1584451382), true, Logger);
        }
    }

    private sealed class VersionMatcher
    {
        public Version Version;
        public string Channel;

        /// <summary>
        /// Version is compared with the == operator, which compares values and treats two nulls as
        /// equal. Channel uses string equality. For example, Version 2.1 with Channel "beta"
        /// matches only entries whose account channel is "beta" and whose version is 2.1.
        /// </summary>
        internal bool Matches((AccountEntry, Version) entry)
        {
            var (account, version) = entry;
            if (Version == version && account.Channel == Channel)
            {
                return true;
            }
            return false;
        }
    }

    private static async Task MonitorUpgradeResultAsync(ClientStateDatabase config, Obvilin.BlipData.ObvilinService.Hoster.OperationsBasicRoot operations, CancellationToken cancellation)
    {
        var interval = TimeSpan.FromHours(12);
        while (!cancellation.IsCancellationRequested)
        {
            var state = config.GetSession().GetTextSetting45();
            var startedUtc = config.GetSession().GetDateSetting46();
            if (state == "1.0.0.0")
            {
                // With a null start date, the loop keeps waiting and never processes the result.
                if (startedUtc is DateTime startedAt)
                {
                    // The interval is 12 hours. A start 13 hours ago is processed now, while one
                    // 11 hours ago waits another 45 seconds and is checked again.
                    if (DateTime.UtcNow - startedAt > interval)
                    {
                        operations.StartedUpgradeOption.Update(StartedUpgradeOption.CreateBlankSlate());
                        config.GetSession().SetDateSetting46(DateTime.UtcNow);
                        config.GetSession().SetTextSetting45("Included previous upgrade result in updated run file.");
                        // A missing or unparsable setting yields a null id rather than an
                        // exception.
                        Guid? upgradeId = Guid.TryParse(config.GetSession().GetTextSetting41(), out var parsedId) ? parsedId : (Guid?)null;
                        // Settings 46 and 45 are read back after being rewritten above, so the
                        // record carries the current time and the new text.
                        operations.PreviousUpgradeResult.Update(new PreviousUpgradeResult(config.GetSession().GetTextSetting40(), upgradeId, config.GetSession().GetDateSetting46(), config.GetSession().GetTextSetting45()));
                        // These settings are cleared only after the record has captured settings
                        // 40 and 41.
                        config.GetSession().SetTextSetting41(null);
                        config.GetSession().SetTextSetting40(null);
                        config.GetSession().SetTextSetting42(null);
                        config.GetSession().SetTextSetting43(null);
                        config.GetSession().SetTextSetting44(null);
                        return;
                    }
                }
                await Task.Delay(TimeSpan.FromSeconds(45));
            }
            else
            {
                return;
            }
        }
    }

    private sealed class UpgradeCheckCommand
    {
        public BlipHostController Host;
        public ClientSession Request;

        internal async Task RunCheckAsync()
        {
            // Passes the stored session to the host context's ConfirmNodeAsync and awaits it.
            await Host.hostContext.ConfirmNodeAsync(Request);
        }
    }

    private sealed class LineWrapper
    {
        public int Width;

        /// <summary>
        /// Trims the text and splits it into lines of about Width columns. Every whitespace
        /// character counts as one column. For example, with Width 5, "ab cd" produces "ab " and
        /// "cd".
        /// </summary>
        internal IReadOnlyList<string> Wrap(string text)
        {
            text = text.Trim();
            if (text == string.Empty)
            {
                // Empty or all-whitespace input returns one empty line rather than an empty list.
                return new[] { string.Empty };
            }
            var lines = new List<string>(2);
            var line = new StringBuilder(Width);
            var word = new StringBuilder(Width / 2);
            int remaining = Width;
            int wordLength = 0;
            for (int i = 0; i < text.Length; i++)
            {
                char current = text[i];
                if (!char.IsWhiteSpace(current))
                {
                    word.Append(current);
                    remaining--;
                    wordLength++;
                    if (remaining <= 0)
                    {
                        lines.Add(line.ToString());
                        line.Clear();
                        remaining = Width;
                    }
                }
                else
                {
                    // Tabs and newlines become spaces. Runs of whitespace are not collapsed.
                    current = ' ';
                    if (wordLength > 0)
                    {
                        wordLength = 0;
                        line.Append(word);
                        word.Clear();
                    }
                    remaining--;
                    // At 0 the space still fits as the last column. At -1 the line is already
                    // full, so the space is dropped before the line is flushed.
                    if (remaining == 0 || remaining == -1)
                    {
                        if (remaining == 0)
                        {
                            line.Append(current);
                        }
                        lines.Add(line.ToString());
                        line.Clear();
                        remaining = Width;
                    }
                    else
                    {
                        line.Append(current);
                    }
                }
            }
            // Because the text was trimmed, it ends with a non-whitespace character. This final
            // word is therefore always flushed into the last line.
            if (wordLength > 0)
            {
                line.Append(word);
                lines.Add(line.ToString());
            }
            return lines;
        }
    }

    private sealed class SpecificVersionUpgrader
    {
        public BlipPrepareSpecificVersionUpgradeMessageToService Request;
        public Action<BlipMessageFromService> Reply;
        public MessageHandlers Client;

        internal async Task UpgradeAsync()
        {
            // If ResolveUpgradeAsync throws, Reply is never called.
            PrepareOutcome outcome = await Client.service.ResolveUpgradeAsync(Request.Version, Request.Channel, Request.DownloadKey);
            // The reply echoes the requested version and is true only for PrepareOutcome.Prepared.
            // Every other outcome reports false.
            Reply(new BlipUpgradePrepareSpecificVersionResponseMessageFromService(Request.Version, outcome == PrepareOutcome.Prepared));
        }
    }

    public sealed partial class ReportSettingsWatcher : ServiceBase
    {
        private ILogger<ReportSettingsWatcher> logger;
        private StateObservable<ClientStateDatabase> configSource;
        private readonly BlipHostedValue<SMTPSettings> smtpSettings;
        private readonly BlipHostedValue<ReportRecipients> recipients;
        private readonly ILogger<SmtpReportSender> notifierLogger;
        /// <summary>
        /// Starts out holding null until a sender is set.
        /// </summary>
        private readonly ObservableValue<SmtpReportSender> mailReporter = new ObservableValue<SmtpReportSender>(null, null);

        /// <summary>
        /// Declares ClientStateDatabase as the base service's dependency type and registers
        /// configSource as the observable that supplies it.
        /// </summary>
        public ReportSettingsWatcher(ILoggerFactory loggerFactory, StateObservable<ClientStateDatabase> configSource, BlipHostedValue<SMTPSettings> smtpSettings, BlipHostedValue<ReportRecipients> recipients)
            : base(new[] { typeof(ClientStateDatabase) })
        {
            logger = loggerFactory.CreateLogger<ReportSettingsWatcher>();
            notifierLogger = loggerFactory.CreateLogger<SmtpReportSender>();
            this.configSource = configSource;
            this.smtpSettings = smtpSettings;
            this.recipients = recipients;
            this.RegisterDependency<ClientStateDatabase>(configSource);
        }
    }
}
