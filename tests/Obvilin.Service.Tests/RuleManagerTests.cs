using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Obvilin.BlipData.ObvilinService.Hoster;
using Obvilin.Service.Shared;
using Xunit;

namespace Obvilin.Service.Tests
{
    /// <summary>
    /// Rules as the console sets them: stored, applied by the rule pipeline and published in the
    /// hosted settings the console mirrors.
    /// </summary>
    public class RuleManagerTests
    {
        sealed class FixedClock : Clock
        {
            public DateTime GetUtcTime() => new DateTime(2024, 5, 1, 12, 0, 0, DateTimeKind.Utc);
            public void RunWhenDue(DateTime dueTime, Action action, string description) { }
        }

        sealed class RecordingClock : Clock
        {
            public readonly List<DateTime> Scheduled = new List<DateTime>();
            public DateTime GetUtcTime() => new DateTime(2024, 5, 1, 12, 0, 0, DateTimeKind.Utc);
            public void RunWhenDue(DateTime dueTime, Action action, string description) { Scheduled.Add(dueTime); action(); }
        }

        sealed class SignallingLogger : ILogger<PeerAddressCache>
        {
            public readonly SemaphoreSlim Logged = new SemaphoreSlim(0);
            public IDisposable BeginScope<TState>(TState state) => null;
            public bool IsEnabled(LogLevel logLevel) => true;
            public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter) => Logged.Release();
        }

        [Fact]
        public void PeerExpiryIsScheduledAgainAfterTheLastEntriesExpired()
        {
            var clock = new RecordingClock();
            var sync = new RuleSyncManager(NullLogger<RuleSyncManager>.Instance, null, null, null, null, clock, new DiagnosticsSink(false, false));
            var logger = new SignallingLogger();
            var peers = new PeerAddressCache(logger, new ConditionConverter(), sync, false);
            // The expiry time the rule pipeline hands on, as it does after tracking new addresses.
            var scheduleExpiry = (Action<DateTime>)typeof(RuleSyncManager).GetField("_transmitPotentialFlooderDetectionSystemTime", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(sync);
            var first = clock.GetUtcTime();

            scheduleExpiry(first);
            Assert.True(logger.Logged.Wait(TimeSpan.FromSeconds(10)));
            scheduleExpiry(first.AddMinutes(1));

            Assert.Equal(new[] { first, first.AddMinutes(1) }, clock.Scheduled);
        }

        [Fact]
        public async Task RuleSetByTheConsoleIsStoredAppliedAndPublished()
        {
            string root = Path.Combine(Path.GetTempPath(), "obvilin-db-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(root);
            var db = new BlockDatabase(new FolderPath(root), "blocks.db", NullLogger.Instance);
            await Assert.ThrowsAsync<ArgumentException>(() => db.Initialize(NullLoggerFactory.Instance));
            var clock = new FixedClock();
            var hosted = new Root();
            var converter = new ConditionConverter();
            var sync = new RuleSyncManager(NullLogger<RuleSyncManager>.Instance, db, null, null, null, clock, new DiagnosticsSink(false, false));
            sync.SetConfigRoots(hosted.Configuration.Settings, hosted.Status.ReloadInfo);
            sync.SetRuleSet(converter);
            var peers = new PeerAddressCache(NullLogger<PeerAddressCache>.Instance, converter, sync, false);
            var manager = new BlipRuleManager(db, sync, converter, peers, null, CancellationToken.None, new ReportWriterFactory(hosted.Text), clock);
            var condition = new EvaluationRequest(DefaultCalendar.GetSourceD(), ConditionComponentFieldOperator.Equals, false, ConditionComponentFieldOperatorFlags.None);
            var ruleId = Guid.NewGuid();

            manager.SetRule(new BlipSetRuleMessageToService(ruleId, "failed logons", true, 10, 5, 60, condition.ToNode(), 0, BlockDatabase.GetDefaultGroupId(), 1, false));

            var applied = Assert.Single(sync.SnapshotRules()).Value;
            Assert.Equal(ruleId, applied.GetGuid());
            var published = Assert.Single(hosted.Configuration.Settings.Rules.Value.Values);
            Assert.Equal("failed logons", published.Name);
            Assert.Single(hosted.Configuration.Settings.RuleGroups.Value.Values);
        }
    }
}
