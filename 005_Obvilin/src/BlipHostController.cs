/*
 * Runs the host side of an upgrade service and renders blip data as text. It starts upgrade runs
 * in the background, moves a finished upgrade's recorded result from settings into operations
 * state, and decides whether an upgrade can be prepared for an app. It also sorts exceptions into
 * ignorable and loggable ones, and on each timer tick rebuilds a settings view and logs only what
 * changed since the previous tick. The text writers recurse through snapshot, group, property,
 * value and nested property lists, raising and lowering IndentedTextWriter.Indent in matched pairs
 * so each call leaves the depth where it found it.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Obvilin.BlipData.Common;
using Obvilin.BlipData.ObvilinService.Hoster;
using Obvilin.Service.Shared;

internal sealed partial class BlipHostController : ConfiguredService {

    /// <summary>
    /// Packs the request id and reply callback into an OwnerContext, then queues its
    /// RunUpgradeAsync on the thread pool. The method returns once the work is queued, so an
    /// exception from the run never reaches this caller.
    /// </summary>
    void RunInBackground(
        string how,
        Guid requestId,
        Action<BlipMessageFromService> replyOutputter
    ) {
        // All context fields are set before Task.Run, so the background run sees them filled in.
        var context = new OwnerContext();
        context.owner = this;
        context.licenseId = requestId;
        context.onMessage = replyOutputter;

        loggerFactory.CreateLogger(StringTable.GetPropertyName(-1584456732)).LogInformation(
            StringTable.GetPropertyName(-1584456710),
            how
        );

        // Note, we're not keeping track of the returned Task, it continues independently.
        Task.Run(context.RunUpgradeAsync);
    }

    /// <summary>
    /// Text setting 41 holds the upgrade id as text. Any text that Guid.TryParse rejects, including
    /// null or empty, becomes a null id here instead of an error.
    /// </summary>
    void ParseAndApplyUpgrade(
            SettingsStore settings,
            OperationsBasicRoot operations
    ) {
        Guid? previousUpgradeAvailableUpgradeId;
        if(Guid.TryParse(settings.GetTextSetting41(), out var parsedPreviousUpgradeAvailableUpgradeId)) {

            previousUpgradeAvailableUpgradeId = parsedPreviousUpgradeAvailableUpgradeId;
        }
        else {

            previousUpgradeAvailableUpgradeId = null;
        }

        ApplyUpgradeState(
            settings,
            operations,
            previousUpgradeAvailableUpgradeId
        );
    }

    /// <summary>
    /// Copies the recorded upgrade result out of settings 40, 45 and 46 into
    /// operations.PreviousUpgradeResult, together with the id parsed by the caller. It then resets
    /// StartedUpgradeOption and clears settings 40 to 46. The reads must come before the clears, or
    /// the published result would contain only nulls.
    /// </summary>
    void ApplyUpgradeState(
            SettingsStore settings,
            OperationsBasicRoot operations,
            Guid? previousUpgradeAvailableUpgradeId
    ) {
        operations.PreviousUpgradeResult.Update(
            new PreviousUpgradeResult(
                settings.GetTextSetting40(),
                previousUpgradeAvailableUpgradeId,
                settings.GetDateSetting46(),
                settings.GetTextSetting45()
            )
        );

        operations.StartedUpgradeOption.Update(
            StartedUpgradeOption.CreateBlankSlate()
        );

        settings.SetTextSetting41(null);

        settings.SetTextSetting45(null);

        settings.SetDateSetting46(null);

        settings.SetTextSetting40(null);

        settings.SetTextSetting42(null);

        settings.SetTextSetting43(null);

        settings.SetTextSetting44(null);

        // Called once, after all seven settings have been set to null.
        licenseService.GetWriteQueue().HasChangesPersisted("still playing around");
    }

    /// <summary>
    /// Returns Unsupported when appId does not parse as a version or when the channel has no
    /// portMap entry. It returns NotFound when an explicit key matches nothing. In every other case
    /// it picks an account overview and returns Prepared or NotPrepared from the license check.
    /// </summary>
    async Task<PrepareOutcome> ResolveUpgradeAsync(string appId, string upgradeName, string? upgradeKey) {
        var matcher = new VersionMatcher();
        matcher.Channel = upgradeName;

        var logger = loggerFactory.CreateLogger(StringTable.GetPropertyName(-1584450727));
        logger.LogInformation(
            StringTable.GetPropertyName(-1584451040),
            appId,
            matcher.Channel
        );

        // A null here ends resolution before any lookup or license check runs.
        matcher.Version = ParseVersionOrNull(appId);
        if(matcher.Version == null) {

            logger.LogInformation(
                StringTable.GetPropertyName(-1584450049),
                appId
            );
            return PrepareOutcome.Unsupported;
        }

        if(!portMap.ContainsKey(matcher.Channel)) {

            logger.LogInformation(
                StringTable.GetPropertyName(-1584450162),
                appId,
                matcher.Channel
            );
            return PrepareOutcome.Unsupported;
        }

        // This snapshot value, as a string, is both the version passed to the channel lookup below
        // and the version that gets logged.
        AlertEvent currentVersion = licenseService.GetAlertLog().GetSnapshot().GetValue();

        AccountOverview overview;
        // An explicit key takes priority over the channel lookup. Only the key path has a NotFound
        // outcome.
        if(upgradeKey != null) {

            var found = await clock.FindByKeyAsync(upgradeKey);
            if(found == null) {

                return PrepareOutcome.NotFound;
            }
            overview = found;
        }
        else {

            overview = await clock.FindAsync(
                matcher.Channel,
                StringTable.GetPropertyName(-1584451149),
                currentVersion.ToString()
            );
        }

        logger.LogInformation(
            StringTable.GetPropertyName(-1584450243),
            currentVersion.ToString()
        );

        licenseService.GetEventLog().GetSnapshot().GetValue();
        licenseService.GetTimeoutPolicy().GetSnapshot().GetValue();

        // Passing matcher.Matches as a delegate makes the license check use the Channel and
        // Version set above.
        var licensed = await CheckLicenseAsync(overview, matcher.Matches);
        return licensed ? PrepareOutcome.Prepared : PrepareOutcome.NotPrepared;
    }

    /// <summary>
    /// Hooks both AppDomain events. FirstChanceException fires for every thrown exception, even one
    /// that is later caught, so it logs far more than unhandled failures do. Each call adds another
    /// pair of handlers.
    /// </summary>
    void HookAppDomainErrors(
        ILoggerFactory lf
    ) {
        var errorLogger = new UnhandledErrorLogger();
        errorLogger.Logger = lf.CreateLogger("TimeZoneWatching");
        AppDomain.CurrentDomain.UnhandledException += errorLogger.OnUnhandledException;
        AppDomain.CurrentDomain.FirstChanceException += errorLogger.OnFirstChanceException;
    }

    /// <summary>
    /// Returns true for connection aborts and resets, WebSocket errors and ProcessingException. A
    /// SocketException counts only with error code 995, and an IndexOutOfRangeException only when
    /// its stack trace passes through the Kestrel Libuv ReadStop path. Anything else is left to
    /// ExceptionFilter.IsIgnorable.
    /// </summary>
    static bool IsIgnorableException(
        Exception ex
    ) {
        switch(ex) {

            case ProcessingException _:
            case Microsoft.AspNetCore.Connections.ConnectionAbortedException _:
            case Microsoft.AspNetCore.Connections.ConnectionResetException _:
            case System.Net.WebSockets.WebSocketException _:
                return true;

            case System.Net.Sockets.SocketException socketException:
                // 995: The I/O operation has been aborted because of either a thread exit or an application request.
                return socketException.ErrorCode == 995;

            case System.IndexOutOfRangeException indexOutOfRange when indexOutOfRange.StackTrace.Contains("Microsoft.AspNetCore.Server.Kestrel.Transport.Libuv.Internal.Networking.UvStreamHandle.ReadStop"):
                return true;

            default:
                return ExceptionFilter.IsIgnorable(ex);
        }
    }

    /// <summary>
    /// Flattens AggregateException recursively, so each leaf exception gets its own log entry.
    /// Every aggregate level appends a marker and the type name to the prefix. For example, an
    /// aggregate inside an aggregate that holds X logs X with that suffix twice. The ignorable
    /// filter applies only to leaves, and only when considerDebuggingStopped is true.
    /// </summary>
    static void LogExceptionTree(
        Exception ex,
        string preMessage,
        bool considerDebuggingStopped,
        Microsoft.Extensions.Logging.ILogger logger
    ) {
        if(ex is AggregateException ae) {

            foreach(var subException in ae.InnerExceptions) {

                LogExceptionTree(
                    subException,
                    preMessage + $" (7b25acbcbde84fbb96066c8c87bab0f6) {nameof(AggregateException)}",
                    considerDebuggingStopped,
                    logger
                );
            }
        }
        else {

            if(considerDebuggingStopped && IsIgnorableException(ex)) {

                return;
            }

            // The exception object is passed to the logger and its ToString text is also put in
            // the message, so the details appear twice.
            logger.LogError(
                ex,
                preMessage + " (7ca5217806e84019af54f6559af5f4ae) " + ex.ToString()
            );
        }
    }

    /// <summary>
    /// Maps only Arm, Arm64, X64 and X86. Any other Architecture value throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    LogEvent MapArchitecture(Architecture architecture) {
        switch(architecture) {

            case Architecture.Arm:
                return LogEvent.Arm;
            case Architecture.Arm64:
                return LogEvent.Arm64;
            case Architecture.X64:
                return LogEvent.X64;
            case Architecture.X86:
                return LogEvent.X86;
            default:
                throw new ArgumentOutOfRangeException(StringTable.GetPropertyName(-1584456869), architecture, null);
        }
    }

    /// <summary>
    /// Plain field read with no locking; SetLastTask below writes it the same way.
    /// </summary>
    public Task GetLastTask() {
        return lastTask;
    }

    public void SetLastTask(Task task) {
        lastTask = task;
    }

    /// <summary>
    /// The object parameter matches a timer callback. The snapshot is refreshed first, so if
    /// RefreshSnapshot throws, retryCount is not incremented for that tick. Interlocked keeps the
    /// count exact when callbacks overlap.
    /// </summary>
    void OnTimerTick(object state) {
        RefreshSnapshot();
        int count = Interlocked.Increment(ref retryCount);
        GetLogger().LogDebug(
            string.Format(StringTable.GetPropertyName(-1584456916), DateTime.UtcNow, count)
        );
    }

    /// <summary>
    /// Builds a settings pair from the default config, validates it, takes its strict view and
    /// diffs it against the view stored in blockingProvider. If building or validation throws,
    /// blockingProvider is not replaced, and the next tick compares against the last view that got
    /// through.
    /// </summary>
    void RefreshSnapshot() {
        SettingsPair pair = SettingsPairBuilder.Build(configSource.CreateDefault());
        SettingsValidator.Validate(pair);
        BlipMetricCollection current = pair.GetStrictView();
        BlipMetricCollection changes = DiffMetrics(blockingProvider, current);
        // Stored only after the diff, so the diff is taken against the previous view and not
        // against itself.
        blockingProvider = current;

        // Checking IsEnabled first skips formatting and walking all four change maps when debug
        // logging is off.
        if(GetLogger().IsEnabled(LogLevel.Debug)) {

            GetLogger().LogDebug(
                string.Format(StringTable.GetPropertyName(-1584456951), GitContext.Describe())
            );

            foreach(var entry in changes.GetEnumMetrics()) {

                GetLogger().LogDebug(
                    StringTable.GetPropertyName(-1584457012),
                    entry.Key.GetKeyName(),
                    entry.Value.GetName() ?? entry.Value.GetVersion().ToString()
                );
            }

            foreach(var entry in changes.GetBooleanMetrics()) {

                GetLogger().LogDebug(
                    StringTable.GetPropertyName(-1584457012),
                    entry.Key.GetKeyName(),
                    entry.Value
                );
            }

            foreach(var entry in changes.GetTextMetrics()) {

                GetLogger().LogDebug(
                    StringTable.GetPropertyName(-1584457012),
                    entry.Key.GetKeyName(),
                    entry.Value
                );
            }

            foreach(var entry in changes.GetLongMetrics()) {

                GetLogger().LogDebug(
                    StringTable.GetPropertyName(-1584457012),
                    entry.Key.GetKeyName(),
                    entry.Value
                );
            }
        }
    }

    /// <summary>
    /// Walks the union of both key sets and keeps each key whose after value differs from its
    /// before value. A missing side reads as default(T). Example with int values: before {a:1, b:2,
    /// d:5} and after {a:1, b:3, c:4} gives {b:3, c:4, d:0}. Only values are compared, so a key
    /// added with value 0, or removed while holding 0, does not show up.
    /// </summary>
    IReadOnlyDictionary<TKey, T> DiffDictionaries<TKey, T>(
        IReadOnlyDictionary<TKey, T> before,
        IReadOnlyDictionary<TKey, T> after)
        where T : IEquatable<T> {

        var valuesInBeforeAfter = before.Keys.Concat(after.Keys).Distinct();

        var dictOfAfterValues = valuesInBeforeAfter.ToDictionary(
            key => key,
            key =>
            {
                var beforeValueExists = before.TryGetValue(key, out var beforeValue);
                var afterValueExists = after.TryGetValue(key, out var afterValue);

                return new { beforeValueExists, beforeValue = beforeValue!, afterValueExists, afterValue = afterValue! };
            }
        );

        var comparer = System.Collections.Generic.EqualityComparer<T>.Default;

        var projectedAfterValuesAffectedByChanges = new Dictionary<TKey, T>();
        foreach(var (key, value) in dictOfAfterValues) {

            if(!comparer.Equals(value.afterValue, value.beforeValue)) {

                projectedAfterValuesAffectedByChanges[key] = value.afterValue;
            }
        }

        var fars = projectedAfterValuesAffectedByChanges;
        return fars;
    }

    /// <summary>
    /// Does nothing when not running as a service, and in that case the cancellation below is not
    /// signalled. Otherwise, when start/stop report recipients exist, it queues a stop
    /// notification, writes an event log entry and blocks until the notification completes or 15
    /// seconds pass. The notification's own timeout is 12 seconds. The wait's result is ignored,
    /// and cancellation follows either way.
    /// </summary>
    public override void StopCore() {
        if(blockRegistry.NotRunningAsService()) {

            return;
        }

        var reportSender = messageRouter.MailReporters.GetValue();
        if(reportSender != null && reportSender.HasRecipients(ReportKind.StartStop)) {

            GetLogger().LogInformation("-EnsureServiceNotListening");

            var subject = StringTable.GetPropertyName(-1584452837) + Environment.UserDomainName + StringTable.GetPropertyName(-1584576249) + Environment.MachineName + StringTable.GetPropertyName(-1584457078);
            var message = subject + Environment.NewLine + StringTable.GetPropertyName(-1584452915);
            var notification = new NotificationMessage(ReportKind.StartStop, subject, message, null);
            notification.StartTimeout(TimeSpan.FromSeconds(12));
            reportSender.QueueReport(notification);
            EventLogWriter.WriteEventLog(
                subject + Environment.NewLine + message,
                EventLogEntryType.Information,
                EventCodes.ServiceStopping
            );
            notification.GetCompletionTask().Wait(TimeSpan.FromSeconds(15));
        }

        cancellation.Cancel();

        GetLogger().LogInformation("ok -EnsureServiceNotListening");
    }

    /// <summary>
    /// Position i+1 gets its tens digit at each multiple of 10, a plus sign at other multiples of
    /// 5, and a dash elsewhere. For example, 12 gives "----+----1--". From position 100 on, the
    /// tens number has two or more digits, so the string grows longer than characters. A negative
    /// count throws from the StringBuilder constructor, and zero returns an empty string.
    /// </summary>
    internal static string BuildRuler(int characters) {
        var upperRulerBuffer = new System.Text.StringBuilder(characters);
        for(int i = 0; i < characters; i++) {

            int oneBased = i + 1;
            var remainder = oneBased % 10;
            if(remainder == 0) {

                upperRulerBuffer.Append(oneBased / 10);
                continue;
            }

            var remainder2 = oneBased % 5;
            if(remainder2 == 0) {

                upperRulerBuffer.Append('+');
                continue;
            }

            upperRulerBuffer.Append('-');
        }
        var upperRuler = upperRulerBuffer.ToString();
        return upperRuler;
    }

    /// <summary>
    /// A null list writes nothing. Each property writes "key -&gt; " and then its value, which
    /// completes the line.
    /// </summary>
    internal static void WritePropList(
        IReadOnlyList<Obvilin.Service.Shared.BlipData.BlipDataPropModel>? props,
        IndentedTextWriter writer
    ) {
        if(props == null) {

            return;
        }

        foreach(var prop in props) {

            writer.Write($"{prop.Key} -> ");

            WritePropValue(
                prop.Value,
                writer,
                false
            );
        }
    }

    /// <summary>
    /// writeInline chooses Write or WriteLine only for the scalar cases. Bytes and shape values
    /// always write whole lines, one indent level deeper. A null value matches no type pattern and
    /// so reaches the throwing default case.
    /// </summary>
    internal static void WritePropValue(
        Obvilin.Service.Shared.BlipData.BlipDataPropValueModel? value,
        IndentedTextWriter writer,
        bool writeInline
    ) {
        switch(value) {

            case Obvilin.Service.Shared.BlipData.BlipDataPropValueBoolModel valueBool: {

                WriteLineOrText((valueBool.Value?.ToString() ?? "null"));
                break;
            }
            case Obvilin.Service.Shared.BlipData.BlipDataPropValueBytesModel valueBytes: {

                writer.Indent++;
                // BitConverter renders bytes as hyphen-separated hex, so {0x01, 0xAB} becomes
                // "01-AB".
                writer.WriteLine(valueBytes.Value == null ? "null" : BitConverter.ToString(valueBytes.Value));
                writer.Indent--;
                break;
            }
            case Obvilin.Service.Shared.BlipData.BlipDataPropValueDateTimeUTCModel valueDateTime: {

                // "O" is the round-trip format, which keeps full precision and the UTC marker.
                WriteLineOrText((valueDateTime.Value?.ToString("O") ?? "null"));
                break;
            }
            case Obvilin.Service.Shared.BlipData.BlipDataPropValueGuidModel valueGuid: {

                WriteLineOrText((valueGuid.Value?.ToString() ?? "null"));
                break;
            }
            case Obvilin.Service.Shared.BlipData.BlipDataPropValueStringModel valueString: {

                WriteLineOrText(valueString.Value ?? "null");
                break;
            }
            case Obvilin.Service.Shared.BlipData.BlipDataPropValueLongModel valueInt: {

                // The invariant culture keeps the digits free of locale-specific group separators.
                WriteLineOrText((valueInt.Value?.ToString(System.Globalization.CultureInfo.InvariantCulture) ?? "null"));
                break;
            }
            case Obvilin.Service.Shared.BlipData.BlipDataPropValueShapeCollectionModel propValueShapeArray: {

                writer.Indent++;
                // The header line carries the shape type and the object count. Each object then
                // gets an opening line, with its properties one level deeper.
                writer.WriteLine(StringTable.GetPropertyName(-1584589515) + propValueShapeArray.ShapeType + "> " + propValueShapeArray.Objects.Count.ToString() + StringTable.GetPropertyName(-1584457091));

                foreach(var shape in propValueShapeArray.Objects) {

                    writer.WriteLine(StringTable.GetPropertyName(-1584457099));
                    writer.Indent++;
                    WritePropList(shape, writer);
                    writer.Indent--;
                }
                writer.WriteLine(StringTable.GetPropertyName(-1584575277));
                writer.Indent--;
                break;
            }
            case Obvilin.Service.Shared.BlipData.BlipDataPropValueShapeKeyedCollectionModel valueShapeKeyedCollection: {

                writer.Indent++;
                writer.WriteLine(StringTable.GetPropertyName(-1584457138) + valueShapeKeyedCollection.ShapeType + "> " + valueShapeKeyedCollection.Objects.Count.ToString() + StringTable.GetPropertyName(-1584457091));
                foreach(var mapping in valueShapeKeyedCollection.Objects) {

                    // Keys are written inline, so a scalar key and " ->" share one line, and the
                    // mapped properties follow one level deeper.
                    WritePropValue(mapping.Key, writer, true);
                    writer.WriteLine(" ->");
                    writer.Indent++;
                    WritePropList(mapping.Value, writer);
                    writer.Indent--;
                }
                writer.WriteLine(StringTable.GetPropertyName(-1584589817));
                writer.Indent--;
                break;
            }
            case Obvilin.Service.Shared.BlipData.BlipDataPropValueShapeModel propValueShapeObj: {

                writer.Indent++;
                writer.WriteLine(StringTable.GetPropertyName(-1584589515) + propValueShapeObj.ShapeType);
                WritePropList(propValueShapeObj.Properties, writer);
                writer.WriteLine(StringTable.GetPropertyName(-1584575277));
                writer.Indent--;
                break;
            }
            default: {

                throw new System.ArgumentOutOfRangeException($"(cf43edb3f90b419492dfcf3592d8b9dd)");
            }
        }

        // Captures writer and writeInline from the enclosing call, so every scalar case follows
        // the same inline choice.
        void WriteLineOrText(string dataForInline) {
            if(writeInline) {
                writer.Write(dataForInline);
            }
            else {

                writer.WriteLine(dataForInline);
            }
        }
    }

    /// <summary>
    /// Same output as a single item of WritePropList, for callers that hold one property.
    /// </summary>
    internal static void WriteProp(
        Obvilin.Service.Shared.BlipData.BlipDataPropModel prop,
        IndentedTextWriter writer
    ) {
        writer.Write($"{prop.Key} -> ");

        WritePropValue(
            prop.Value,
            writer,
            false
        );
    }

    /// <summary>
    /// Writes properties before subgroups and recurses once per nesting level. The closing
    /// "end|group" is written back at the group's own indent.
    /// </summary>
    internal static void WriteGroup(
        Obvilin.Service.Shared.BlipData.BlipDataGroupModel group,
        IndentedTextWriter writer
    ) {
        writer.WriteLine($"group {group.GroupKey}");
        writer.Indent++;
        foreach(var props in group.Properties) {

            WriteProp(props, writer);
        }

        foreach(var subGroup in group.SubGroups) {

            WriteGroup(subGroup, writer);
        }

        writer.Indent--;
        writer.WriteLine("end|group");
    }

    /// <summary>
    /// Wraps the root group between a fixed opening line and a fixed closing line, with the group
    /// one level in.
    /// </summary>
    internal static void WriteSnapshot(
        Obvilin.Service.Shared.BlipData.BlipDataSnapshotMessage snapshot,
        IndentedTextWriter writer
    ) {
        writer.WriteLine(StringTable.GetPropertyName(-1584457138));
        writer.Indent++;
        WriteGroup(snapshot.Root, writer);
        writer.Indent--;
        writer.WriteLine(StringTable.GetPropertyName(-1584589817));
    }

    internal static string SnapshotToString(Obvilin.Service.Shared.BlipData.BlipDataSnapshotMessage snapshot) {
        using var stringWriter = new StringWriter();
        // Indentation uses one tab per level. The text is read from the StringWriter before either
        // writer is disposed at the end of the scope.
        using var indentedTextWriter = new IndentedTextWriter(stringWriter, "\t");
        WriteSnapshot(snapshot, indentedTextWriter);
        var result = stringWriter.ToString();
        return result;
    }

    /// <summary>
    /// Collection and keyed-collection changes write only a label. A set-property change writes its
    /// path, key and value on one line. A null or unknown change throws. Each handled change ends
    /// with one WriteLine, so a bytes or shape value, which already ends its own lines, is followed
    /// by an empty line.
    /// </summary>
    internal static void WriteChange(
        Obvilin.Service.Shared.BlipData.BlipDataIncrementalChange change,
        IndentedTextWriter writer
    ) {
        switch(change) {

            case Obvilin.Service.Shared.BlipData.BlipDataIncrementalChangeCollectionChangesItemProp _: {

                writer.Write("Change collection -> ");
                break;
            }

            case Obvilin.Service.Shared.BlipData.BlipDataIncrementalChangeKeyedCollectionChangesItemProp _: {

                writer.Write("Change keyed collection -> ");
                break;
            }
            case Obvilin.Service.Shared.BlipData.BlipDataIncrementalChangeSetProp setProp: {

                writer.Write($"Change property -> {setProp.GroupPath} : {setProp.PropValue.Key} ->"
                );

                WritePropValue(
                    setProp.PropValue.Value,
                    writer,
                    true
                );
                break;
            }
            default: {

                throw new System.ArgumentOutOfRangeException("(9fbaadd9734946228dd91707ecc15697)");
            }
        }

        writer.WriteLine();
    }

    /// <summary>
    /// Lists each change one level in, between the "update" line and a fixed closing line.
    /// </summary>
    internal static void WriteUpdate(
        Obvilin.Service.Shared.BlipData.BlipDataIncrementalUpdateMessage update,
        IndentedTextWriter writer
    ) {
        writer.WriteLine("update");
        writer.Indent++;
        foreach(var change in update.Changes) {

            WriteChange(change, writer);
        }

        writer.Indent--;
        writer.WriteLine(StringTable.GetPropertyName(-1584457091));
    }

    internal static string UpdateToString(Obvilin.Service.Shared.BlipData.BlipDataIncrementalUpdateMessage snapshot) {
        using var stringWriter = new StringWriter();
        using var indentedTextWriter = new IndentedTextWriter(stringWriter, "\t");
        WriteUpdate(snapshot, indentedTextWriter);
        var result = stringWriter.ToString();
        return result;
    }

    /// <summary>
    /// Writes the count, then each record abbreviated with argument 3, joined by commas. An empty
    /// list gives "0 available upgrades ~ ".
    /// </summary>
    internal static string DescribeList(
        ImmutableList<AddressRecord> availableUpgrades
    ) {
        var result = $"{availableUpgrades.Count} available upgrades ~ {string.Join(", ", availableUpgrades.Select(uv => uv.ToAbbreviatedString(3)))}";
        return result;
    }

    /// <summary>
    /// Delegates to UpgradeWorkflow.ParseVersionOrZero.
    /// </summary>
    internal static Version ParseVersion2(string version) => UpgradeWorkflow.ParseVersionOrZero(version);

    public sealed partial class EventHub {
        CancellationToken stopToken;
        readonly StateObservable<ClientStateDatabase?> changeQueue;
        readonly AppContext options;
        readonly Action<HubEventArgs> onChange;
        readonly Func<bool> isEnabled;
        readonly ILogger<EventHub> logger;
        FileSystemWatcher fileWatcher;
        AppConfig debounceTimer;
        AppConfig retryTimer;
        int pendingCount;

        /// <summary>
        /// Stores the six given dependencies only. The watcher, both timers and pendingCount keep
        /// their default values after construction.
        /// </summary>
        public EventHub(
            CancellationToken stopToken,
            StateObservable<ClientStateDatabase?> changeQueue,
            AppContext options,
            Action<HubEventArgs> onChange,
            Func<bool> isEnabled,
            ILogger<EventHub> logger
        ) {
            this.stopToken = stopToken;
            this.changeQueue = changeQueue;
            this.options = options;
            this.onChange = onChange;
            this.isEnabled = isEnabled;
            this.logger = logger;
        }
    }
}
