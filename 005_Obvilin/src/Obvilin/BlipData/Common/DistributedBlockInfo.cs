/*
 * Holds one immutable block record keyed by BlockID, with optional source, creation, expiry and
 * deletion times and a byte signature. It exposes its key both as an instance property and as a
 * static selector, and lists matching SQL column definitions under a shape name. Equality compares
 * every field, and compares the signature byte by byte.
 */
namespace Obvilin.BlipData.Common
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class DistributedBlockInfo : ShapeBase, IEquatable<DistributedBlockInfo>, IShape<DistributedBlockInfo, Guid>, IKeyed<Guid>, INamedShape
    {
        public DistributedBlockInfo(Guid blockID, Guid? sourceID, string iPAddress, string reportedByIPAddress, DateTime? created, DateTime? expires, byte[] signature, DateTime? deleted)
        {
            this.BlockID = blockID;
            this.SourceID = sourceID;
            this.IPAddress = iPAddress;
            this.ReportedByIPAddress = reportedByIPAddress;
            this.Created = created;
            this.Expires = expires;
            this.Signature = signature;
            this.Deleted = deleted;
        }

        public Guid BlockID { get; }

        public Guid? SourceID { get; }

        public string IPAddress { get; }

        public string ReportedByIPAddress { get; }

        public DateTime? Created { get; }

        public DateTime? Expires { get; }

        public byte[] Signature { get; }

        public DateTime? Deleted { get; }

        /// <summary>
        /// Static form of ShapeKey, so callers can key a collection of these records without an
        /// instance, e.g. when matching them by BlockID.
        /// </summary>
        public static Func<DistributedBlockInfo, Guid> ShapeKeySelector { get; } = sh => sh.BlockID;

        public Guid ShapeKey => this.BlockID;

        internal static string ShapeName => "BlockInfoShape";

        /// <summary>
        /// Yields one SQL column definition per property, in the same order as the constructor
        /// parameters; nullable properties map to NULL columns and the rest to NOT NULL.
        /// </summary>
        internal static IEnumerable<string> EnumerateSubItems()
        {
            yield return "  [BlockId]    uniqueidentifier NOT NULL,";
            yield return "  [SourceId]   uniqueidentifier NULL,";
            yield return "  [IPAddress]  nvarchar(58)     NOT NULL,";
            yield return "  [ReportedByIPAddress]  nvarchar(58)     NOT NULL,";
            yield return "  [Created]    datetime2        NULL,";
            yield return "  [Expires]    datetime2        NULL,";
            yield return "  [Signature]  varbinary(max)   NOT NULL,";
            yield return "  [Deleted]    datetime2        NULL,";
        }

        public override bool Equals(object obj)
        {
            var sh = obj as DistributedBlockInfo;
            if (sh is null)
            {
                return false;
            }

            // Delegates to the typed overload once the cast succeeds, so both paths share one
            // field-by-field comparison.
            return this.Equals(sh);
        }

        public static bool operator ==(DistributedBlockInfo a, DistributedBlockInfo b)
        {
            // Two non-null operands are compared field by field; otherwise the result is true only
            // when both are null.
            if (a is object && b is object)
            {
                return a.Equals(b);
            }

            return a is null && b is null;
        }

        public static bool operator !=(DistributedBlockInfo a, DistributedBlockInfo b) => !(a == b);

        public bool Equals(DistributedBlockInfo other)
        {
            return
                this.BlockID == other.BlockID &&
                this.SourceID == other.SourceID &&
                this.IPAddress == other.IPAddress &&
                this.ReportedByIPAddress == other.ReportedByIPAddress &&
                this.Created == other.Created &&
                this.Expires == other.Expires &&
                (this.Signature == other.Signature || (this.Signature != null && other.Signature != null && this.Signature.SequenceEqual(other.Signature))) &&
                this.Deleted == other.Deleted;
        }
    }
}
