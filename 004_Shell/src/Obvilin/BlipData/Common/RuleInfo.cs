/*
 * Holds one rule record whose eleven values are set once by the constructor and exposed read-only,
 * keyed by RuleID. Equality is by value: the object overload and the == and != operators all route
 * to the typed Equals, which compares every property in turn and the condition bytes by content.
 * The static ShapeName and EnumerateSubItems supply fixed string identifiers for the shape and its
 * items.
 */
using Obvilin.BlipData.Common;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Obvilin.BlipData.Common
{
    public class RuleInfo : BlipDataShapeInstance, IEquatable<RuleInfo>, IKeyedShape<RuleInfo, Guid>, IKeyProvider<Guid>, IShape
    {
        public RuleInfo(Guid ruleID, string name, bool? enabled, long? rangeMinutes, long? blockMinutes, long? count, byte[] conditionMsgPack, long? resetOnSuccessMode, Guid? ruleGroupID, long? orderInGroup, bool? allowShare)
        {
            RuleID = ruleID;
            Name = name;
            Enabled = enabled;
            RangeMinutes = rangeMinutes;
            BlockMinutes = blockMinutes;
            Count = count;
            ConditionMsgPack = conditionMsgPack;
            ResetOnSuccessMode = resetOnSuccessMode;
            RuleGroupID = ruleGroupID;
            OrderInGroup = orderInGroup;
            AllowShare = allowShare;
        }

        public Guid RuleID { get; }
        public string Name { get; }
        public bool? Enabled { get; }
        public long? RangeMinutes { get; }
        public long? BlockMinutes { get; }
        public long? Count { get; }
        public byte[] ConditionMsgPack { get; }
        public long? ResetOnSuccessMode { get; }
        public Guid? RuleGroupID { get; }
        public long? OrderInGroup { get; }
        public bool? AllowShare { get; }

        /// <summary>
        /// Static delegate form of the key, so callers can key a collection of rules without an
        /// instance; it returns the same value as ShapeKey.
        /// </summary>
        public static Func<RuleInfo, Guid> ShapeKeySelector { get; }
            = sh => sh.RuleID;

        public Guid ShapeKey => RuleID;

        internal static string ShapeName => "3524FC38-7DD6-48F4-B918-E93C3F30F3C0";

        /// <summary>
        /// Iterator method: each enumeration restarts and yields the same eleven strings in the
        /// same order.
        /// </summary>
        internal static IEnumerable<string> EnumerateSubItems()
        {
            yield return "4FF85EE1-D5E3-4685-95A9-1F5CDD74DA39";
            yield return "62B8DD8A-ED64-4BC2-ADD7-F43F5FD88635";
            yield return "FF79F359-55F6-4BF9-B912-C20A66501353";
            yield return "35505E38-8D73-4337-B8C5-5BEC781E0E72";
            yield return "ED44B603-C17A-41C4-9838-D41242362153";
            yield return "D9C82B23-83A4-4718-97AB-69D63A4C8D2A";
            yield return "461CD4EB-D82A-49F8-9928-84D8B07BB130";
            yield return "62C92A8F-31E9-454C-B1AD-C1DB937A2205";
            yield return "C49F667E-BDA5-4B34-910F-E06AE14931C5";
            yield return "459302F2-BBC1-48F7-9AA9-3ECDF1407F9D";
            yield return "29D34F06-972A-4A18-B13B-9A02C176F686";
        }

        public override bool Equals(object obj)
        {
            if (!(obj is RuleInfo _obj))
                return false;

            return Equals(_obj);
        }

        /// <summary>
        /// Two nulls compare equal, exactly one null compares unequal, and only two non-null rules
        /// reach Equals.
        /// </summary>
        public static bool operator ==(RuleInfo a, RuleInfo b)
        {
            if ((a is object) && (b is object))
                return a.Equals(b);
            else if ((a is null) && (b is null))
                return true;
            else
                return false;
        }

        public static bool operator !=(RuleInfo a, RuleInfo b)
            => !(a == b);

        public bool Equals(RuleInfo other)
        {
            // The nullable checks below use lifted comparison, so null equals null but null
            // differs from any value; an Enabled of null against false counts as different.
            if (RuleID != other.RuleID) return false;
            if (Name != other.Name) return false;
            if (Enabled != other.Enabled) return false;
            if (RangeMinutes != other.RangeMinutes) return false;
            if (BlockMinutes != other.BlockMinutes) return false;
            if (Count != other.Count) return false;
            // Passes when both arrays are the same reference or both null; fails when only one is
            // null; otherwise compares content, so two separate arrays {1, 2} and {1, 2} are
            // equal.
            if (ConditionMsgPack != other.ConditionMsgPack && (ConditionMsgPack == null || other.ConditionMsgPack == null || !ConditionMsgPack.SequenceEqual(other.ConditionMsgPack))) return false;
            if (ResetOnSuccessMode != other.ResetOnSuccessMode) return false;
            if (RuleGroupID != other.RuleGroupID) return false;
            if (OrderInGroup != other.OrderInGroup) return false;
            if (AllowShare != other.AllowShare) return false;
            return true;
        }
    }
}
