/*
 * Immutable snapshot of one IP address held as a block-list candidate, keyed by the Guid EntryID.
 * It carries an optional score and counts of customers, servers and blocks, plus a DNS hostname,
 * country code, timestamp and enabled flag. Nearly every value is nullable, so a missing figure
 * stays distinct from zero. Equality is by value across all ten properties, and == handles nulls
 * first.
 */
using System;
using System.Collections.Generic;

namespace Obvilin.BlipData.Common
{
    public class GlobalBlockListCandidate : ShapeBase, IEquatable<GlobalBlockListCandidate>, IShape<GlobalBlockListCandidate, Guid>, IKeyed<Guid>, INamedShape
    {
        public GlobalBlockListCandidate(Guid entryID, string iPAddress, long? score, long? numberOfCustomers, long? numberOfServers, long? numberOfBlocks, string dNSHostname, string countryCode, DateTime? timestamp, bool? enabled)
        {
            EntryID = entryID;
            IPAddress = iPAddress;
            Score = score;
            NumberOfCustomers = numberOfCustomers;
            NumberOfServers = numberOfServers;
            NumberOfBlocks = numberOfBlocks;
            DNSHostname = dNSHostname;
            CountryCode = countryCode;
            Timestamp = timestamp;
            Enabled = enabled;
        }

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
        /// The selector and ShapeKey both return EntryID, so two candidates with the same IPAddress
        /// but different EntryIDs are separate keys.
        /// </summary>
        public static Func<GlobalBlockListCandidate, Guid> ShapeKeySelector { get; } = (sh) => sh.EntryID;
        public Guid ShapeKey => EntryID;
        internal static string ShapeName => "GlobalBlockListCandidate";

        /// <summary>
        /// Names come out in constructor and property order, ten in all, matching the ten
        /// properties compared in Equals.
        /// </summary>
        internal static IEnumerable<string> EnumerateSubItems()
        {
            yield return "EntryID";
            yield return "IPAddress";
            yield return "Score";
            yield return "NumberOfCustomers";
            yield return "NumberOfServers";
            yield return "NumberOfBlocks";
            yield return "DNSHostname";
            yield return "CountryCode";
            yield return "Timestamp";
            yield return "Enabled";
        }

        public override bool Equals(object obj)
        {
            if (obj is GlobalBlockListCandidate other)
                return this.Equals(other);
            return false;
        }

        public static bool operator ==(GlobalBlockListCandidate a, GlobalBlockListCandidate b)
        {
            if ((object)a != null && (object)b != null)
                return a.Equals(b);
            if ((object)a == null)
                return (object)b == null;
            return false;
        }

        public static bool operator !=(GlobalBlockListCandidate a, GlobalBlockListCandidate b)
        {
            return !(a == b);
        }

        public bool Equals(GlobalBlockListCandidate other)
        {
            // Two nulls compare equal, and null against a value compares unequal, so a Score of
            // null and a Score of 0 differ, and an Enabled of null differs from false. DateTime
            // equality compares ticks only, so two timestamps with equal ticks but different Kind
            // compare equal. Strings compare ordinally, with case counted.
            return EntryID == other.EntryID && 
                IPAddress == other.IPAddress && 
                Score == other.Score && 
                NumberOfCustomers == other.NumberOfCustomers && 
                NumberOfServers == other.NumberOfServers && 
                NumberOfBlocks == other.NumberOfBlocks && 
                DNSHostname == other.DNSHostname && 
                CountryCode == other.CountryCode && 
                Timestamp == other.Timestamp && 
                Enabled == other.Enabled;
        }
    }
}
