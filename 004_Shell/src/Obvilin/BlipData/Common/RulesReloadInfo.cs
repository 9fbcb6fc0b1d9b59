/*
 * Holds one rules-reload record, keyed by ReloadID, with an optional start time, both fixed at
 * construction. The object overload and the == and != operators route to the typed Equals, which
 * compares both values.
 */
using System;
using System.Collections.Generic;

namespace Obvilin.BlipData.Common
{
    public class RulesReloadInfo : BlipDataShapeInstance, IEquatable<RulesReloadInfo>, IKeyedShape<RulesReloadInfo, Guid>, IKeyProvider<Guid>, IShape
    {
        public RulesReloadInfo(Guid reloadID, DateTime? startedTimestamp)
        {
            ReloadID = reloadID;
            StartedTimestamp = startedTimestamp;
        }

        public Guid ReloadID { get; }
        public DateTime? StartedTimestamp { get; }

        public static Func<RulesReloadInfo, Guid> ShapeKeySelector { get; }
            = sh => sh.ReloadID;

        public Guid ShapeKey => ReloadID;

        internal static string ShapeName => "619B4A13-8E8B-4020-982C-22C98C3B7682";

        /// <summary>
        /// Iterator method yielding the same two fixed strings on every enumeration.
        /// </summary>
        internal static IEnumerable<string> EnumerateSubItems()
        {
            yield return "91A7E36B-34EF-4565-B465-A98C151D8BA8";
            yield return "0849C5BA-2E15-4AC7-B013-08C3C825379C";
        }

        public override bool Equals(object obj)
        {
            if (!(obj is RulesReloadInfo _obj))
                return false;

            return Equals(_obj);
        }

        /// <summary>
        /// Two nulls are equal, one null is unequal, and only two non-null values reach Equals.
        /// </summary>
        public static bool operator ==(RulesReloadInfo a, RulesReloadInfo b)
        {
            if ((a is object) && (b is object))
                return a.Equals(b);
            else if ((a is null) && (b is null))
                return true;
            else
                return false;
        }

        public static bool operator !=(RulesReloadInfo a, RulesReloadInfo b)
            => !(a == b);

        public bool Equals(RulesReloadInfo other)
        {
            if (ReloadID != other.ReloadID) return false;
            // DateTime equality compares ticks only, so the same instant stored with different
            // DateTimeKind values still counts as equal; null equals only null.
            if (StartedTimestamp != other.StartedTimestamp) return false;
            return true;
        }
    }
}
