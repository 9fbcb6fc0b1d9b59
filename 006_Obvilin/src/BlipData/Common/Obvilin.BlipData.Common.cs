/*
 * Immutable records for blip data shapes, where each type has a key property that identifies an
 * entry (a Guid or a long) and equality based on the value of every field. The constructor takes
 * its values in the same order that EnumerateSubItems yields the property names. ShapeKey and
 * ShapeKeySelector both return that key, and ShapeName gives a fixed name string. Equals(object)
 * and the == and != operators all end up in the typed Equals, which compares the fields one by
 * one.
 */
using System;
using System.Collections.Generic;
using System.Net;


namespace Obvilin.BlipData.Common
{
    /// <summary>
    /// An entry keyed by EntryID where every other value is optional: the numeric, DateTime and
    /// bool members are nullable, and the constructor stores the strings as given without checking
    /// them.
    /// </summary>
    public class GlobalBlockListCandidate : Obvilin.Service.Shared.IBlipDataShape, IEquatable<GlobalBlockListCandidate>, Obvilin.Service.Shared.IBlipDataKeyShape<GlobalBlockListCandidate, System.Guid>
    {
        public Guid EntryID { get; }
        public string IPAddress { get; }
        public long? Score { get; }
        public long? NumberOfCustomers { get; }
        public long? NumberOfServers { get; }
        public long? NumberOfBlocks { get; }
        public string DNSHostname { get; }
        public string CountryCode { get; }
        public DateTime? Timestamp { get; }
        public bool? Enabled { get; }
        /// <summary>
        /// Returns EntryID, which also takes part in the field-by-field equality, so two candidates
        /// with the same EntryID but different Scores are not equal.
        /// </summary>
        public System.Guid ShapeKey { get { return this.EntryID; } }
        internal static string ShapeName { get { return "GlobalBlockListCandidate"; } }
        /// <summary>
        /// Yields the ten property names in constructor parameter order, starting with EntryID.
        /// </summary>
        internal static IEnumerable<string> EnumerateSubItems() { yield return nameof(EntryID); yield return nameof(IPAddress); yield return nameof(Score); yield return nameof(NumberOfCustomers); yield return nameof(NumberOfServers); yield return nameof(NumberOfBlocks); yield return nameof(DNSHostname); yield return nameof(CountryCode); yield return nameof(Timestamp); yield return nameof(Enabled); }
        /// <summary>
        /// The as cast yields null for any other type. The null test then goes through operator ==,
        /// which handles null without calling back into Equals.
        /// </summary>
        public override bool Equals(Object obj) { var other = obj as GlobalBlockListCandidate; if (other == null) { return false; } return this.Equals(other); }
        /// <summary>
        /// Uses is null rather than == so the check does not recurse into this operator. Two nulls
        /// compare equal, and a null compared with an instance is unequal.
        /// </summary>
        public static bool operator ==(GlobalBlockListCandidate a, GlobalBlockListCandidate b) { if(!(a is null || b is null)) { return a.Equals(b); } return (a is null && b is null); }
        public static bool operator !=(GlobalBlockListCandidate a, GlobalBlockListCandidate b) { return !(a == b); }
        /// <summary>
        /// Nullable members compare with lifted ==, so null equals null but null and 0 differ: a
        /// Score of null against a Score of 0 makes the entries unequal. Strings compare by ordinal
        /// value. DateTime compares ticks only, so timestamps with equal ticks but different Kind
        /// count as equal.
        /// </summary>
        public bool Equals(GlobalBlockListCandidate other) { return (this.EntryID == other.EntryID && this.IPAddress == other.IPAddress && this.Score == other.Score && this.NumberOfCustomers == other.NumberOfCustomers && this.NumberOfServers == other.NumberOfServers && this.NumberOfBlocks == other.NumberOfBlocks && this.DNSHostname == other.DNSHostname && this.CountryCode == other.CountryCode && this.Timestamp == other.Timestamp && this.Enabled == other.Enabled); }
        public GlobalBlockListCandidate(Guid entryID, string iPAddress, long? score, long? numberOfCustomers, long? numberOfServers, long? numberOfBlocks, string dNSHostname, string countryCode, DateTime? timestamp, bool? enabled)
        {
            this.EntryID = entryID;
            this.IPAddress = iPAddress;
            this.Score = score;
            this.NumberOfCustomers = numberOfCustomers;
            this.NumberOfServers = numberOfServers;
            this.NumberOfBlocks = numberOfBlocks;
            this.DNSHostname = dNSHostname;
            this.CountryCode = countryCode;
            this.Timestamp = timestamp;
            this.Enabled = enabled;
        }
        /// <summary>
        /// Gives the same key as ShapeKey as a cached delegate, for callers that need a key
        /// function instead of an instance property.
        /// </summary>
        public static Func<GlobalBlockListCandidate, System.Guid> ShapeKeySelector { get; } = sh => sh.EntryID;
    }
    public class RulesReloadInfo : Obvilin.Service.Shared.IBlipDataShape, IEquatable<RulesReloadInfo>, Obvilin.Service.Shared.IBlipDataKeyShape<RulesReloadInfo, System.Guid>
    {
        public Guid ReloadID { get; }
        public DateTime? StartedTimestamp { get; }
        public System.Guid ShapeKey { get { return this.ReloadID; } }
        internal static string ShapeName { get { return "RulesReloadInfo"; } }
        internal static IEnumerable<string> EnumerateSubItems() { yield return nameof(ReloadID); yield return nameof(StartedTimestamp); }
        public override bool Equals(Object obj) { var other = obj as RulesReloadInfo; if (other == null) { return false; } return this.Equals(other); }
        public static bool operator ==(RulesReloadInfo a, RulesReloadInfo b) { if(!(a is null || b is null)) { return a.Equals(b); } return (a is null && b is null); }
        public static bool operator !=(RulesReloadInfo a, RulesReloadInfo b) { return !(a == b); }
        /// <summary>
        /// Equal when ReloadID matches and the timestamps are either both null or both hold the
        /// same value. A null timestamp never equals a set one.
        /// </summary>
        public bool Equals(RulesReloadInfo other) { return (this.ReloadID == other.ReloadID && (this.StartedTimestamp == other.StartedTimestamp || (this.StartedTimestamp.HasValue && other.StartedTimestamp.HasValue && this.StartedTimestamp.Value == other.StartedTimestamp.Value))); }
        public RulesReloadInfo(Guid reloadID, DateTime? startedTimestamp)
        {
            this.ReloadID = reloadID;
            this.StartedTimestamp = startedTimestamp;
        }
        public static Func<RulesReloadInfo, System.Guid> ShapeKeySelector { get; } = sh => sh.ReloadID;
    }
    /// <summary>
    /// Keyed by a long KeyID instead of a Guid. All six strings still take part in equality, so the
    /// same KeyID with different Text is a different value.
    /// </summary>
    public class TranslationString : Obvilin.Service.Shared.IBlipDataShape, IEquatable<TranslationString>, Obvilin.Service.Shared.IBlipDataKeyShape<TranslationString, System.Int64>
    {
        public long KeyID { get; }
        public string Language { get; }
        public string Domain { get; }
        public string Purpose { get; }
        public string Item { get; }
        public string Key { get; }
        public string Text { get; }
        public System.Int64 ShapeKey { get { return this.KeyID; } }
        internal static string ShapeName { get { return "TranslationString"; } }
        internal static IEnumerable<string> EnumerateSubItems() { yield return nameof(KeyID); yield return nameof(Language); yield return nameof(Domain); yield return nameof(Purpose); yield return nameof(Item); yield return nameof(Key); yield return nameof(Text); }
        public override bool Equals(Object obj) { var other = obj as TranslationString; if (other == null) { return false; } return this.Equals(other); }
        public static bool operator ==(TranslationString a, TranslationString b) { if(!(a is null || b is null)) { return a.Equals(b); } return (a is null && b is null); }
        public static bool operator !=(TranslationString a, TranslationString b) { return !(a == b); }
        /// <summary>
        /// String comparisons are ordinal and case-sensitive, so a Language of "en" and "EN" make
        /// two entries unequal.
        /// </summary>
        public bool Equals(TranslationString other) { return (this.KeyID == other.KeyID && this.Language == other.Language && this.Domain == other.Domain && this.Purpose == other.Purpose && this.Item == other.Item && this.Key == other.Key && this.Text == other.Text); }
        public TranslationString(long keyID, string language, string domain, string purpose, string item, string key, string text)
        {
            this.KeyID = keyID;
            this.Language = language;
            this.Domain = domain;
            this.Purpose = purpose;
            this.Item = item;
            this.Key = key;
            this.Text = text;
        }
        public static Func<TranslationString, System.Int64> ShapeKeySelector { get; } = sh => sh.KeyID;
    }
}
