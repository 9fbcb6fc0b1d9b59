using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using MessagePack;
using Microsoft.Extensions.Logging.Abstractions;
using Obvilin.Service.Shared;
using Xunit;

namespace Obvilin.Service.Tests
{
    /// <summary>
    /// A rule added to BlockDatabase comes back with its condition, in the condition form the
    /// console and the service share (ConditionComponentMsgPack).
    /// </summary>
    public class RuleStoreTests
    {
        [Fact]
        public async Task AddedRuleComesBackWithItsCondition()
        {
            string root = Path.Combine(Path.GetTempPath(), "obvilin-db-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(root);
            var db = new BlockDatabase(new FolderPath(root), "blocks.db", NullLogger.Instance);
            await Assert.ThrowsAsync<ArgumentException>(() => db.Initialize(NullLoggerFactory.Instance));
            var condition = Rule.AllOf(new Rule[]
            {
                new EvaluationRequest(DefaultCalendar.GetSourceD(), ConditionComponentFieldOperator.Equals, false, ConditionComponentFieldOperatorFlags.None),
                new EvaluationRequest(DefaultCalendar.GetSourceC(), ConditionComponentFieldOperator.StringStartsWith, "adm", ConditionComponentFieldOperatorFlags.Invert),
            });
            var rule = new BlockRule(Guid.NewGuid(), true, "brute force", TimeSpan.FromMinutes(10), 5, TimeSpan.FromMinutes(60), condition, ResetMode.Reset, BlockDatabase.GetDefaultGroupId(), 3, false);

            db.InsertRecord(rule);
            var (stored, _) = Assert.Single(db.GetRecordPairs(new ConditionConverter()));

            Assert.Equal(rule.GetId(), stored.GetId());
            Assert.Equal(TimeSpan.FromMinutes(10), stored.GetEventWindow());
            Assert.Equal(5, stored.GetEventCount());
            Assert.Equal(ResetMode.Reset, stored.GetKind());
            Assert.Equal(MessagePackSerializer.SerializeToJson(condition.ToNode()), MessagePackSerializer.SerializeToJson(stored.GetCondition().ToNode()));
            var chain = Assert.IsType<ProofChain>(stored.GetCondition().ToNode());
            Assert.IsType<RuleValue>(Assert.IsType<ServiceConfigRecord>(chain.Items[1]).Schedule);
        }
    }
}
