#nullable enable
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Obvilin.BlipData.Common;
using Obvilin.BlipData.ObvilinService.Hoster;
using Obvilin.Service.Shared;

internal sealed partial class BlipHostController
{
    public sealed partial class EventHub
    {
        /// <summary>
        /// A file found in the watched configuration folder.
        /// </summary>
        public sealed class HubEventArgs : ImportFileRequest
        {
            public HubEventArgs(string filePath) : base(filePath)
            {
            }
        }

        /// <summary>
        /// Watches the configuration folder; a file created or changed there is looked at.
        /// </summary>
        public void Start()
        {
            FolderPath folder = options.GetConfigDirectory();
            folder.EnsureDirectory();
            fileWatcher = new FileSystemWatcher(folder.GetFullPath());
            fileWatcher.Created += (sender, e) => Publish(new HubEventArgs(e.FullPath));
            fileWatcher.Changed += (sender, e) => Publish(new HubEventArgs(e.FullPath));
            fileWatcher.EnableRaisingEvents = true;
            stopToken.Register(fileWatcher.Dispose);
        }

        public void Publish(HubEventArgs args)
        {
            if (stopToken.IsCancellationRequested || !isEnabled())
            {
                return;
            }
            pendingCount++;
            logger.LogInformation(nameof(Publish) + " {File} {Count}", args.FilePath, pendingCount);
            onChange(args);
        }

        /// <summary>
        /// Looks at every association file already in the configuration folder.
        /// </summary>
        public Task RefreshAsync()
        {
            FolderPath folder = options.GetConfigDirectory();
            if (folder.Exists())
            {
                foreach (string file in Directory.GetFiles(folder.GetFullPath()))
                {
                    if (new FileInfo(file).Length <= AssociationFileHandler.MaxConsideredBytes && AssociationFileHandler.TryParseFile(File.ReadAllBytes(file)) != null)
                    {
                        Publish(new HubEventArgs(file));
                    }
                }
            }
            return Task.CompletedTask;
        }
    }

    public sealed partial class LicenseEmailNotifier
    {
        private readonly ILogger<LicenseEmailNotifier> logger;
        private readonly StateObservable<SmtpReportSender> licenseProvider;
        private readonly Root hostRoot;

        /// <summary>
        /// Publishes the licence as the checker reports it and, while the client state is open,
        /// mails its problems to the licence-info recipients.
        /// </summary>
        public LicenseEmailNotifier(ILoggerFactory loggerFactory, StateObservable<SmtpReportSender> licenseProvider, LicenseChecker checker, StateObservable<ClientStateDatabase?> databases, Root hostRoot)
            : base(new[] { typeof(ClientStateDatabase) })
        {
            this.logger = loggerFactory.CreateLogger<LicenseEmailNotifier>();
            this.licenseProvider = licenseProvider;
            this.hostRoot = hostRoot;
            this.RegisterDependency(databases);
            checker.GetLicenseState().Subscribe(UpdateLicenseState);
            checker.Status.Subscribe(UpdateLicenseStatus);
            checker.Status
                .CombineLatest(checker.GetLicenseState(), checker.GetTrialState(), ((IObservable<ClientStateDatabase?>)databases).Where(database => database != null), (schedule, info, trial, database) => ((ScheduleState?)schedule, info, trial, database!))
                .Subscribe(NotifyLicenseProblems);
        }

        private static string GetSentKey(ParticularLicenseEmail particularLicenseEmail) => nameof(ParticularLicenseEmail) + "." + particularLicenseEmail;

        private static bool LicenseCanBeSentAgain(ClientStateDatabase database, ParticularLicenseEmail particularLicenseEmail) => database.GetStringSetting(GetSentKey(particularLicenseEmail), null) == null;

        private static void SetParticularLicenseEmailSent(ClientStateDatabase database, ParticularLicenseEmail particularLicenseEmail, DateTime sentAt) => database.SetStringSetting(GetSentKey(particularLicenseEmail), sentAt.ToString("O", CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// What one upgrade-option selection runs with: the platform and architecture it picks for,
    /// the lowest version worth offering and the filter a specific request adds.
    /// </summary>
    private sealed class UpgradeContext2
    {
        public AlertEvent Platform;
        public LogEvent Architecture;
        public string? PlatformName;
        public Version MinimumVersion = null!;
        public Predicate<(AccountEntry, Version)>? Filter;
        public bool IsFiltered;

        internal bool MatchesPlatform(AccountEntry entry) => entry.Platform == PlatformName && entry.Architecture == Architecture.ToString();

        internal bool IsApplicable((Version serviceVersion, Version minOSVer, Version maxOSVer, AccountEntry Fourth) range) => range.serviceVersion > MinimumVersion;

        internal bool PassesFilter((Version serviceVersion, Version minOSVer, Version maxOSVer, AccountEntry Fourth) range) => Filter!((range.Fourth, range.serviceVersion));

        internal AvailableUpgradeOption ToUpgradeOption(AccountEntry? entry) => new AvailableUpgradeOption(entry!.Name, entry.Version, entry.GroupName, IsFiltered);
    }

    /// <summary>
    /// The options a selection offers, by release id.
    /// </summary>
    private sealed class OptionBag
    {
        public ImmutableDictionary<string, AvailableUpgradeOption> availableOptions = ImmutableDictionary<string, AvailableUpgradeOption>.Empty;

        internal bool IsPreparedOrListed(KeyValuePair<string, AvailableUpgradeOption> option) => option.Value.SpecificallyPrepared == true || availableOptions.ContainsKey(option.Key);

        internal bool IsNotPreparedAndUnlisted(KeyValuePair<string, AvailableUpgradeOption> option) => !IsPreparedOrListed(option);
    }

    /// <summary>
    /// The projections the controller hands to its queries.
    /// </summary>
    internal static class DetectorMappings
    {
        internal static class ObservationProjector
        {
            internal static (Version serviceVersion, Version minOSVer, Version maxOSVer, AccountEntry Fourth) ToVersionRange(AccountEntry entry) =>
                (ParseVersion2(entry.Version), ParseVersion2(entry.MinOSVersion), ParseVersion2(entry.MaxOSVersion), entry);

            internal static Version GetServiceVersion((Version serviceVersion, Version minOSVer, Version maxOSVer, AccountEntry Fourth) range) => range.serviceVersion;

            internal static string GetOptionKey(AvailableUpgradeOption option) => option.ReleaseID;

            internal static bool IsPrepared(KeyValuePair<string, AvailableUpgradeOption> option) => option.Value.SpecificallyPrepared == true;

            internal static bool IsNotPrepared(KeyValuePair<string, AvailableUpgradeOption> option) => option.Value.SpecificallyPrepared != true;

            internal static BlipObservation ToBlipObservation((long, BlipObservationRecord) observation)
            {
                (long id, BlipObservationRecord record) = observation;
                return new BlipObservation(record.GetOwner().GetFirst(), record.IsActive(), record.Label, IpAddressConverter2.FormatAddress(record.GetAddress()), record.GetObservedAtUtc(), Array.Empty<BlipExtraFieldValue>(), null, id);
            }

            internal static string GetDetectorKey(DetectorInfo detector) => detector.Identifier;

            internal static Guid GetTagId(AccessPolicy.PolicyTag tag) => tag.TagId;

            internal static ConnectedTag ToConnectedTag(AccessPolicy.PolicyTag tag) => new ConnectedTag(tag.TagId, tag.Name);
        }
    }

    private sealed class AccessReportResponder
    {
        public Action<BlipMessageFromService> Reply = null!;
        public bool Replied;

        internal void OnResponse(BlipAccessReportResponseMessageFromService response)
        {
            if (Replied)
            {
                return;
            }
            Replied = true;
            Reply(response);
        }
    }

    public sealed partial class DetectorHost
    {
        internal sealed partial class ObservationCollector
        {
            /// <summary>
            /// New observations update each address's latest success and failure (loopback
            /// addresses are left out).
            /// </summary>
            internal void Publish(IReadOnlyList<BlipObservationRecord> records)
            {
                var cache = DelegateCache.Instance;
                var present = records.Where(DelegateCache.ObservationNotNullFilter ??= cache.IsEntryPresent).Where(DelegateCache.NonLoopbackFilter ??= cache.IsNonLoopbackEntry);
                var latest = present.GroupBy(DelegateCache.AddressTextSelector ??= cache.GetAddressText).ToDictionary(group => group.Key, group =>
                {
                    Observations.Value.TryGetValue(group.Key, out LatestIPObservation? previous);
                    DateTime? success = group.Where(DelegateCache.FlaggedFilter ??= cache.IsFlagged).Select(DelegateCache.TimeSelector ??= cache.GetTimestamp).Cast<DateTime?>().Max();
                    DateTime? failure = group.Where(DelegateCache.NotFlaggedFilter ??= cache.IsNotFlagged).Select(DelegateCache.TimeSelectorAlt ??= cache.GetTimestampAlt).Cast<DateTime?>().Max();
                    return new LatestIPObservation(group.Key, success ?? previous?.LatestSuccessTimestamp, failure ?? previous?.LatestFailTimestamp, previous?.CountryCode);
                });
                if (latest.Count > 0)
                {
                    Observations.AddOrSetItems(latest);
                }
            }
        }
    }
}
