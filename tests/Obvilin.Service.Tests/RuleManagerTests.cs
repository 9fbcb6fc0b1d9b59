using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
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
