using System;
using System.Collections.Generic;
using MessagePack;
using Obvilin.Service.Shared;
using Xunit;

namespace Shell.Tests
{
    public class RuleConditionTests
    {
        [Fact]
        public void RuleConditionRoundTripsThroughMessagePack()
        {
            ConditionComponentMsgPack condition = new ProofChain(CombineKind.Or, new ConditionComponentMsgPack[]
            {
                new ServiceConfigRecord(null, "country", CombineMode.Country, new CountryCodeList(new[] { "DE", "FR" }), ConditionComponentFieldOperatorFlags.Invert, null),
                new ProofChain(CombineKind.Any, new ConditionComponentMsgPack[] { new EmptyCondition(string.Empty) }),
            });

            var copy = MessagePackSerializer.Deserialize<ConditionComponentMsgPack>(MessagePackSerializer.Serialize(condition));

            var chain = Assert.IsType<ProofChain>(copy);
            Assert.Equal(CombineKind.Or, chain.Header);
            var record = Assert.IsType<ServiceConfigRecord>(chain.Items[0]);
            Assert.Equal(ConditionComponentFieldOperatorFlags.Invert, record.Policy);
            Assert.Equal(new[] { "DE", "FR" }, Assert.IsType<CountryCodeList>(record.Schedule).Value);
            Assert.IsType<EmptyCondition>(Assert.IsType<ProofChain>(chain.Items[1]).Items[0]);
        }

        [Fact]
        public void GroupDepthCountsNestedGroupsOnly()
        {
            var id = Guid.NewGuid();
            var leaf = new TypedValueEntry(new ServiceConfigRecord(null, "user", CombineMode.Equal, new RuleValue("x"), ConditionComponentFieldOperatorFlags.None, null), id);
            var inner = new AllGroup(new IFilterNodeModel[] { leaf }, id);
            var outer = new AllAndCommand(new IFilterNodeModel[] { leaf, inner }, id);

            Assert.Equal(1, new AllGroup(new IFilterNodeModel[] { leaf }, id).GetDepth());
            Assert.Equal(2, outer.GetDepth());
        }

        [Fact]
        public void RemoveChildByIdDropsTheMatchAndReplaceOutOfRangeKeepsChildren()
        {
            var owner = Guid.NewGuid();
            IFilterNodeModel Leaf() => new TypedValueEntry(new ServiceConfigRecord(null, "f", CombineMode.Equal, new BoolLiteral(true), ConditionComponentFieldOperatorFlags.None, null), owner);
            IFilterNodeModel keep = Leaf(), drop = Leaf();
            var group = new AllGroup(new[] { drop, keep }, owner);

            group.RemoveChildById(drop.GetId());

            Assert.Throws<IndexOutOfRangeException>(() => group.ReplaceChildAt(5, Leaf()));
            Assert.Same(keep, Assert.Single(group.GetChildItems()));
        }

        [Fact]
        public void ConditionTextJoinsListValuesAndNoFlagsFormatEmpty()
        {
            var entry = new TypedValueEntry(new ServiceConfigRecord("name", "url", CombineMode.In, new LongListPayload(new long[] { 3, 7 }), ConditionComponentFieldOperatorFlags.None, null), Guid.NewGuid());
            Assert.EndsWith(", 3, 7]", entry.ToString());

            Assert.Equal(string.Empty, ConditionComponentFieldOperatorFlags.None.Format(ExtraFieldKind.String));
        }
    }
}
