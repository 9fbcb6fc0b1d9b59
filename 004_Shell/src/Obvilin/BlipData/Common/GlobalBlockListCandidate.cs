using System;
using System.Collections.Generic;

namespace Obvilin.BlipData.Common;

/// <summary>
///   Represents the properties of a global block list candidate.
/// </summary>
public class GlobalBlockListCandidate
    : BlipDataShapeInstance, IEquatable<GlobalBlockListCandidate>, IKeyedShape<GlobalBlockListCandidate, Guid>,
        IKeyProvider<Guid>, IShape
{
    /// <summary>
    /// Every field except EntryID may be null. Values are stored without range or format checks.
    /// </summary>
    public GlobalBlockListCandidate(Guid entryID, string? iPAddress, long? score, long? numberOfCustomers,
        long? numberOfServers, long? numberOfBlocks, string? dNSHostname, string? countryCode, DateTime? timestamp,
        bool? enabled)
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

    /// <summary>
    ///   The ID of the global block list candidate entry.
    /// </summary>
    public Guid EntryID { get; }

    /// <summary>
    ///   The IP address associated with the global block list candidate.
    /// </summary>
    public string? IPAddress { get; }

    /// <summary>
    ///   The score of the global block list candidate.
    /// </summary>
    public long? Score { get; }

    /// <summary>
    ///   The number of customers associated with the global block list candidate.
    /// </summary>
    public long? NumberOfCustomers { get; }

    /// <summary>
    ///   The number of servers associated with the global block list candidate.
    /// </summary>
    public long? NumberOfServers { get; }

    /// <summary>
    ///   The number of blocks associated with the global block list candidate.
    /// </summary>
    public long? NumberOfBlocks { get; }

    /// <summary>
    ///   The DNS host name assigned to the global block list candidate.
    /// </summary>
    public string? DNSHostname { get; }

    /// <summary>
    ///   The country/region code of the global block list candidate.
    /// </summary>
    public string? CountryCode { get; }

    /// <summary>
    ///   The date-time of the global block list candidate entry.
    /// </summary>
    public DateTime? Timestamp { get; }

    /// <summary>
    /// The key is EntryID alone, not IPAddress. Nothing here stops one address from appearing under
    /// several keys.
    /// </summary>
    public Guid ShapeKey => EntryID;

    /// <summary>
    ///   A boolean value indicating whether the IP entry is enabled.
    /// </summary>
    public bool? Enabled { get; }

    /// <summary>
    /// This selector must give the same value as ShapeKey.
    /// </summary>
    public static Func<GlobalBlockListCandidate, Guid> ShapeKeySelector { get; } = sh => sh.EntryID;

    internal static string ShapeName => "GlobalBlockListCandidate";
    /// <summary>
    /// The first two names are string literals and do not follow renames. The rest come from
    /// nameof.
    /// </summary>
    internal static IEnumerable<string> EnumerateSubItems()
    {
        yield return "GlobalBlockList";
        yield return "GlobalBlockLists";
        yield return nameof(Location);
        yield return nameof(Geo);
        yield return nameof(MSSharedCleanupPreference_Indicator);
        yield return nameof(MSSharedCleanupPreference_Indicator_Context);
    }

    public override bool Equals(object? obj)
    {
        if (obj is not GlobalBlockListCandidate shape)
        {
            return false;
        }

        return Equals(shape);
    }

    /// <summary>
    /// Two nulls are equal. A null and a non-null instance are not.
    /// </summary>
    public static bool operator ==(GlobalBlockListCandidate? a, GlobalBlockListCandidate? b)
    {
        if (a is not null && b is not null)
        {
            return a.Equals(b);
        }

        return a is null && b is null;
    }

    public static bool operator !=(GlobalBlockListCandidate? a, GlobalBlockListCandidate? b)
    {
        return !(a == b);
    }

    /// <summary>
    /// All ten fields take part. Nullable fields use lifted ==, so two nulls are equal. Timestamp
    /// compares ticks only: two values with the same ticks but a different DateTimeKind are equal.
    /// </summary>
    public bool Equals(GlobalBlockListCandidate other)
        => EntryID == other.EntryID &&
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
