using System;
using System.Collections.Generic;
using System.Net;

/// <summary>
///     Holds the outcome of a single probe.
/// </summary>
internal sealed class ProbeResult2
{
    /// <summary>
    /// Immutable record of one probe. Every field is readonly and set once in the constructor.
    /// </summary>
    private readonly long _sequence;

    private readonly DateTime _startTime;

    private readonly DateTime _endTime;

    private readonly IReadOnlyList<long> _hops;

    /// <summary>
    /// May hold either an IPv4 or an IPv6 address; the type does not restrict it.
    /// </summary>
    private readonly IPAddress _address;

    private readonly bool _isSuccessful;

    /// <summary>
    /// Separate from start and end time, so a result can be captured after the probe itself
    /// finished.
    /// </summary>
    private readonly DateTime _capturedAt;

    /// <summary>
    ///     Initializes a new instance of the <see cref="ProbeResult2" /> class.
    /// </summary>
    /// <param name="sequence">The sequence number.</param>
    /// <param name="startTime">The start time.</param>
    /// <param name="endTime">The end time.</param>
    /// <param name="hops">The hops.</param>
    /// <param name="address">The IP address.</param>
    /// <param name="isSuccessful">A value indicating whether the probe was successful.</param>
    /// <param name="capturedAt">The timestamp at which the result was captured.</param>
    public ProbeResult2(long sequence, DateTime startTime, DateTime endTime, IReadOnlyList<long> hops, IPAddress address, bool isSuccessful, DateTime capturedAt)
    {
        _sequence = sequence;
        _startTime = startTime;
        _endTime = endTime;
        // The list reference is kept as passed. Changes made through another reference to the same
        // list will show up here.
        _hops = hops;
        _address = address;
        _isSuccessful = isSuccessful;
        // The constructor does not check that endTime is after startTime, and it does not reject
        // null hops or a null address.
        _capturedAt = capturedAt;
    }

    /// <summary>
    ///     Returns a string that represents this instance.
    /// </summary>
    /// <returns>
    ///     A <see cref="string" /> that represents this instance.
    /// </returns>
    public override string ToString() => string.Format(StringTable.GetPropertyName(-1584633990), GetSequence(), GetAddress(), GetStartTime(), GetEndTime(), string.Join(StringTable.GetPropertyName(-1584589555), GetHops()), IsSuccessful() ? StringTable.GetPropertyName(-1584634123) : StringTable.GetPropertyName(-1584634142), GetCapturedAt());

    /// <summary>
    ///     Gets the value.
    /// </summary>
    /// <returns>
    ///     The result.
    /// </returns>
    public long GetSequence() => _sequence;

    /// <summary>
    ///     Gets the value.
    /// </summary>
    /// <returns>
    ///     The result.
    /// </returns>
    public DateTime GetStartTime() => _startTime;

    /// <summary>
    ///     Gets the value.
    /// </summary>
    /// <returns>
    ///     The result.
    /// </returns>
    public DateTime GetEndTime() => _endTime;

    /// <summary>
    ///     Gets the value.
    /// </summary>
    /// <returns>
    ///     The result.
    /// </returns>
    public IReadOnlyList<long> GetHops() => _hops;

    /// <summary>
    ///     Gets the value.
    /// </summary>
    /// <returns>
    ///     The result.
    /// </returns>
    public IPAddress GetAddress() => _address;

    /// <summary>
    ///     Gets the value.
    /// </summary>
    /// <returns>
    ///     The result.
    /// </returns>
    public bool IsSuccessful() => _isSuccessful;

    /// <summary>
    ///     Gets the value.
    /// </summary>
    /// <returns>
    ///     The result.
    /// </returns>
    public DateTime GetCapturedAt() => _capturedAt;
}
