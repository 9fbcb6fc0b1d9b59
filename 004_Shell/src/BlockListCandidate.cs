/*
 * Holds one block-list entry (an address range plus its scores, counts, hostname, country,
 * timestamp and enabled flag) and exposes it to WPF bindings, sorting and display. FromCandidate
 * builds an entry from a GlobalBlockListCandidate whose fields may be missing, and returns null
 * when a required one is absent. CompareTo defines a total order across nine of the fields, and
 * the relational operators route through that order. The read-only properties derive display
 * values from the stored fields. PrintMembers and Deconstruct expose the same fields in
 * constructor order.
 */
using Obvilin.BlipData.Common;
using Obvilin.Common;
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;

/// <summary>
/// Sealed, so the private PrintMembers below is the hook the record's ToString calls to fill its
/// braces.
/// </summary>
public sealed record BlockListCandidate : IComparable<BlockListCandidate>, IComparable
{
    /// <summary>
    /// These four fields change through Set methods. Changing one while the instance sits in a
    /// sorted collection can leave the collection out of order.
    /// </summary>
    private IPRange _addressRange;
    private Guid _identifier;
    /// <summary>
    /// Readonly fields are set in the constructor or through the init accessors, so they are fixed
    /// once the object is built.
    /// </summary>
    private readonly long _score;
    private readonly long _numberOfCustomers;
    private readonly long _numberOfServers;
    private readonly long _numberOfBlocks;
    private readonly string _dnsHostname;
    private readonly string _countryCode;
    private DateTime _timestamp;
    private bool _enabled;

    /// <summary>
    /// Stores every argument as given. Nothing is validated here, so null strings can only be ruled
    /// out by callers such as FromCandidate.
    /// </summary>
    public BlockListCandidate(
        IPRange ip,
        Guid id,
        long score,
        long numberOfCustomers,
        long numberOfServers,
        long numberOfBlocks,
        string dnsHostname,
        string countryCode,
        DateTime timestamp,
        bool enabled)
    {
        _addressRange = ip;
        _identifier = id;
        _score = score;
        _numberOfCustomers = numberOfCustomers;
        _numberOfServers = numberOfServers;
        _numberOfBlocks = numberOfBlocks;
        _dnsHostname = dnsHostname;
        _countryCode = countryCode;
        _timestamp = timestamp;
        _enabled = enabled;
    }

    public IPRange GetAddressRange() => _addressRange;

    public void SetAddressRange(IPRange value) => _addressRange = value;

    public Guid GetIdentifier() => _identifier;

    public void SetIdentifier(Guid value) => _identifier = value;

    public long Score { get => _score; init => _score = value; }

    public long NumberOfCustomers { get => _numberOfCustomers; init => _numberOfCustomers = value; }

    public long NumberOfServers { get => _numberOfServers; init => _numberOfServers = value; }

    public long NumberOfBlocks { get => _numberOfBlocks; init => _numberOfBlocks = value; }

    public string DNSHostname { get => _dnsHostname; init => _dnsHostname = value; }

    public string CountryCode { get => _countryCode; init => _countryCode = value; }

    public DateTime GetTimestamp() => _timestamp;

    public void SetTimestamp(DateTime value) => _timestamp = value;

    public bool IsEnabled() => _enabled;

    public void SetEnabled(bool value) => _enabled = value;

    /// <summary>
    /// Orders lexicographically: the first field that differs decides the result. The enabled flag
    /// is not part of the order, so two entries that differ only in it compare as 0.
    /// </summary>
    public int CompareTo(BlockListCandidate? other)
    {
        if (ReferenceEquals(this, other))
            return 0;
        // Any instance sorts after null.
        if (other is null)
            return 1;
        // The address range is compared first, so a sorted list is grouped by range before any
        // score is considered.
        var result = GetAddressRange().CompareTo(other.GetAddressRange());
        if (result != 0)
            return result;
        result = GetIdentifier().CompareTo(other.GetIdentifier());
        if (result != 0)
            return result;
        result = Score.CompareTo(other.Score);
        if (result != 0)
            return result;
        result = NumberOfCustomers.CompareTo(other.NumberOfCustomers);
        if (result != 0)
            return result;
        result = NumberOfServers.CompareTo(other.NumberOfServers);
        if (result != 0)
            return result;
        result = NumberOfBlocks.CompareTo(other.NumberOfBlocks);
        if (result != 0)
            return result;
        // Ordinal comparison makes the order independent of culture. For example, "Z" sorts before
        // "a" because uppercase letters have lower code points.
        result = string.Compare(DNSHostname, other.DNSHostname, StringComparison.Ordinal);
        if (result != 0)
            return result;
        result = string.Compare(CountryCode, other.CountryCode, StringComparison.Ordinal);
        if (result != 0)
            return result;
        return GetTimestamp().CompareTo(other.GetTimestamp());
    }

    /// <summary>
    /// The timestamp is wrapped together with an empty string as the second argument.
    /// </summary>
    public ZonedTimestamp LastUpdated => new(GetTimestamp(), string.Empty);

    /// <summary>
    /// Only the range's start address is formatted, so a wider range shows as its first address.
    /// </summary>
    public string IPAddress => IPAddressParser.FormatIPAddress(GetAddressRange().StartAddress());
    
    public int CompareTo(object? obj)
    {
        if (obj is null)
            return 1;
        if (ReferenceEquals(this, obj))
            return 0;
        // Any object that is not a BlockListCandidate throws instead of being ordered.
        return obj is BlockListCandidate other ? CompareTo(other) : throw new ArgumentException("Object is not a BlackList");
    }

    /// <summary>
    /// Comparer.Default deals with nulls before calling CompareTo: null is less than any instance,
    /// and two nulls are equal, so null &lt; x is true.
    /// </summary>
    public static bool operator <(BlockListCandidate? left, BlockListCandidate? right) =>
        Comparer<BlockListCandidate>.Default.Compare(left, right) < 0;

    public static bool operator >(BlockListCandidate? left, BlockListCandidate? right) =>
        Comparer<BlockListCandidate>.Default.Compare(left, right) > 0;

    public static bool operator <=(BlockListCandidate? left, BlockListCandidate? right) =>
        Comparer<BlockListCandidate>.Default.Compare(left, right) <= 0;

    public static bool operator >=(BlockListCandidate? left, BlockListCandidate? right) =>
        Comparer<BlockListCandidate>.Default.Compare(left, right) >= 0;
    
    /// <summary>
    /// Collapsed rather than Hidden, so an inactive element takes up no layout space.
    /// </summary>
    public Visibility BanActive2 => IsEnabled() ? Visibility.Visible : Visibility.Collapsed;
    
    /// <summary>
    /// Always the opposite of BanActive2, so bound UI can show exactly one of two elements.
    /// </summary>
    public Visibility BanNotActive => IsEnabled() ? Visibility.Collapsed : Visibility.Visible;


    /// <summary>
    /// Maps a GlobalBlockListCandidate with nullable fields to an entry, or returns null.
    /// </summary>
    public static BlockListCandidate? FromCandidate(GlobalBlockListCandidate bl)
    {
        var ip = IpAddressConverter.ParseAddress(bl.IPAddress);
        // The address must parse, and Score, all three counts and Timestamp must have values. A
        // missing hostname or country becomes an empty string, a missing Enabled becomes false,
        // and the single parsed address is wrapped as an IPSingle range.
        if (ip is not null && bl.Score is long score 
                           && bl.NumberOfCustomers is long numberOfCustomers 
                           && bl.NumberOfServers is long numberOfServers
                           && bl.NumberOfBlocks is long numberOfBlocks
                           && bl.Timestamp is DateTime timestamp)
            return new BlockListCandidate(new IPSingle(ip), bl.EntryID, score, numberOfCustomers, numberOfServers,
                numberOfBlocks, bl.DNSHostname ?? string.Empty, bl.CountryCode ?? string.Empty, timestamp,
                bl.Enabled ?? false);
        // Reached when the address fails to parse or any required value is missing. Callers must
        // handle null.
        return null; 
    }

    /// <summary>
    /// Returning true tells ToString that members were written, so it adds the surrounding spacing.
    /// Derived values such as IPAddress and both Visibility values are printed along with the
    /// stored fields.
    /// </summary>
    private bool PrintMembers(StringBuilder sb)
    {
        sb.Append("IP = ");
        sb.Append(GetAddressRange());
        sb.Append(", Id = ");
        sb.Append(GetIdentifier().ToString());
        sb.Append(", Score = ");
        sb.Append(Score.ToString());
        sb.Append(", NumberOfCustomers = ");
        sb.Append(NumberOfCustomers.ToString());
        sb.Append(", NumberOfServers = ");
        sb.Append(NumberOfServers.ToString());
        sb.Append(", NumberOfBlocks = ");
        sb.Append(NumberOfBlocks.ToString());
        sb.Append(", DNSHostname = ");
        sb.Append(DNSHostname);
        sb.Append(", CountryCode = ");
        sb.Append(CountryCode);
        sb.Append(", LastUpdated = ");
        sb.Append(GetTimestamp().ToString());
        sb.Append(", BanActive = ");
        sb.Append(IsEnabled().ToString());
        sb.Append(", LastUpdated = ");
        sb.Append(LastUpdated);
        sb.Append(", IPAddress = ");
        sb.Append(IPAddress);
        sb.Append(", BanActive2 = ");
        sb.Append(BanActive2.ToString());
        sb.Append(", BanNotActive = ");
        sb.Append(BanNotActive.ToString());
        return true;
    }

    /// <summary>
    /// Output parameters follow the constructor's parameter order, so positional deconstruction
    /// matches positional construction.
    /// </summary>
    public void Deconstruct(
        out IPRange ip,
        out Guid id,
        out long score,
        out long numberOfCustomers,
        out long numberOfServers,
        out long numberOfBlocks,
        out string dnsHostname,
        out string countryCode,
        out DateTime timestamp,
        out bool enabled)
    {
        ip = GetAddressRange();
        id = GetIdentifier();
        score = Score;
        numberOfCustomers = NumberOfCustomers;
        numberOfServers = NumberOfServers;
        numberOfBlocks = NumberOfBlocks;
        dnsHostname = DNSHostname;
        countryCode = CountryCode;
        timestamp = GetTimestamp();
        enabled = IsEnabled();
    }
}
