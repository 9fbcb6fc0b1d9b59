using System;
using System.Linq;
using System.Net;
using Obvilin.Common;

/// <summary>
/// Holds two fixed range lists and a combined list, each compiled once for lookups.
/// </summary>
internal static class IpRangeClassifier
{
    private static IPRange[] _firstRanges;
    private static IPRange[] _secondRanges;
    private static IPRange[] _allRanges;
    private static RangeCompiler _allRangesFilter;
    private static RangeCompiler _firstRangesFilter;
    private static RangeCompiler _secondRangesFilter;

    /// <summary>
    /// Both flags are computed separately, so an address can be in both lists, one, or neither.
    /// </summary>
    internal static Classification Classify(IPAddress ipAddress)
    {
        // Filters are set only by Initialize; calling before EnsureInitialized dereferences null.
        bool inFirst = _firstRangesFilter.IsWithinRanges(ipAddress);
        bool inSecond = _secondRangesFilter.IsWithinRanges(ipAddress);

        return new Classification(inFirst, inSecond);
    }

    internal static bool IsInFirstRange(IPAddress ipAddress)
    {
        return _firstRangesFilter.IsWithinRanges(ipAddress);
    }

    internal static bool IsInAllRanges(IPAddress ipAddress)
    {
        return _allRangesFilter.IsWithinRanges(ipAddress);
    }

    /// <summary>
    /// _allRanges is assigned last, so it serves as the done flag; no lock guards concurrent first
    /// calls.
    /// </summary>
    private static void Initialize()
    {
        if (_allRanges != null)
        {
            return;
        }

        _firstRanges = new String[]
        {
            "192.168.0.0/255.255.255.0",
            "192.168.1.0/255.255.255.0",
            "192.168.2.0/255.255.255.0",
            "192.168.3.0/255.255.255.0",

            "192.168.4.0/255.255.255.0",
            "192.168.5.0/255.255.255.0",
            "192.168.6.0/255.255.255.0",
            "192.168.7.0/255.255.255.0",

            "10.0.0.0/255.255.255.0",
            "10.0.1.0/255.255.255.0",
            "10.0.2.0/255.255.255.0",
            "10.0.3.0/255.255.255.0",

            "10.0.4.0/255.255.255.0",
            "10.0.5.0/255.255.255.0",
            "10.0.6.0/255.255.255.0",
            "10.0.7.0/255.255.255.0",
        }.Select(ParseRange).ToArray();

        // Mask ffff:ffff:: keeps only the first 32 bits, so these entries compare just that
        // prefix.
        _secondRanges = new String[]
        {
            "::1:0:0:0/ffff:ffff::",
            "::1:0:0/ffff:ffff::",
            "::1:0/ffff:ffff::",
            "::1/ffff:ffff::",
            StringTable.GetPropertyName(-1584598802),
            StringTable.GetPropertyName(-1584598785),
            StringTable.GetPropertyName(-1584598833),
            StringTable.GetPropertyName(-1584598824),
            StringTable.GetPropertyName(-1584598876),
            StringTable.GetPropertyName(-1584598860),
        }.Select(ParseRange).ToArray();

        _firstRangesFilter = new RangeCompiler(_firstRanges);
        _secondRangesFilter = new RangeCompiler(_secondRanges);
        // Combined list is the first list followed by the second; duplicates are kept.
        _allRanges = _firstRanges.Concat(_secondRanges).ToArray();
        _allRangesFilter = new RangeCompiler(_allRanges);
    }

    public static void EnsureInitialized()
    {
        Initialize();
    }

    /// <summary>
    /// TryParse result is ignored, so an unparsable entry yields the default IPRange.
    /// </summary>
    internal static IPRange ParseRange(string entry)
    {
        IPRange range;
        IPRange.TryParse(entry, out range);
        return range;
    }

    public readonly struct Classification
    {
        private readonly bool _inFirst;
        private readonly bool _inSecond;

        public Classification(bool inFirst, bool inSecond)
        {
            _inFirst = inFirst;
            _inSecond = inSecond;
        }

        public bool InFirst()
        {
            return _inFirst;
        }

        public bool InSecond()
        {
            return _inSecond;
        }
    }
}
