using System;
using System.Linq;
using Obvilin.Service.Shared;
using Xunit;

namespace Shell.Tests
{
    public class RuleClauseTests
    {
        private static readonly Guid Owner = Guid.NewGuid();

        [Fact]
        public void StoredTreeExpandsIntoAlternativesAsTheServiceReadsTheHeaders()
        {
            // All(a, Any(b, c), None(d)), the service's FilterMode values 0, 1, 2: [a, b] or [a, c]; d is in no alternative.
            var tree = IFilterNodeModel.FromMessage(new ProofChain(CombineKind.Or, new ConditionComponentMsgPack[]
            {
                new EmptyCondition("a"),
                new ProofChain(CombineKind.And, new ConditionComponentMsgPack[] { new EmptyCondition("b"), new EmptyCondition("c") }),
                new ProofChain(CombineKind.Any, new ConditionComponentMsgPack[] { new EmptyCondition("d") }),
            }), Owner);

            var names = RuleNodeFactory.ExpandClauses(tree).Select(c => string.Join(",", c.Select(n => n.ToString()))).ToArray();

            Assert.Equal(new[] { "a,b", "a,c" }, names);
            Assert.Equal(0, (int)CombineKind.Or);
            Assert.Empty(RuleNodeFactory.ExpandClauses(new AllGroup(new IFilterNodeModel[0], Owner)));
            Assert.Empty(Assert.Single(RuleNodeFactory.ExpandClauses(new AllAndCommand(new IFilterNodeModel[0], Owner))));
        }

        [Fact]
        public void NewConditionStartsFromTheValueItsFieldsEditorExpects()
        {
            var address = (TypedValueEntry)new ConditionContext("ip", null, null, ExtraFieldKind.String, FieldCharacteristic.IPAddress).CreateNode(Owner);
            var count = (TypedValueEntry)new ConditionContext("n", "det", null, ExtraFieldKind.Long, FieldCharacteristic.Generic).CreateNode(Owner);

            Assert.Equal((null, "ip", CombineMode.InSubnet), (address.Context().DisplayName, address.Context().ServiceUrl, address.Context().Settings));
            Assert.IsType<RuleValue>(address.Context().Schedule);
            Assert.Equal(("det", "n"), (count.Context().DisplayName, count.Context().ServiceUrl));
            Assert.Equal(0L, Assert.IsType<LongValue>(count.Context().Schedule).Value);
        }
    }
}
