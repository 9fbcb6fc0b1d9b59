/*
 * Allocation-free stopwatch that stores a Stopwatch timestamp at start and turns the difference
 * into a TimeSpan whenever asked.
 */
using System;
using System.Diagnostics;

public readonly struct ElapsedTimer
{
    /// <summary>
    /// Converts Stopwatch units to 100 ns TimeSpan ticks: with a 1 GHz frequency this is 0.01, so a
    /// delta of 500,000,000 gives 5,000,000 ticks, or half a second.
    /// </summary>
    private static readonly double TicksPerTimestamp = 1e7 / Stopwatch.Frequency;

    private readonly long startTimestamp;

    private ElapsedTimer(long startTimestamp)
    {
        this.startTimestamp = startTimestamp;
    }

    /// <summary>
    /// A default-constructed instance has a zero start and counts as not running, so calling
    /// Elapsed on it throws.
    /// </summary>
    public bool IsRunning() => startTimestamp != 0L;

    public static ElapsedTimer StartNew() => new(Stopwatch.GetTimestamp());

    public TimeSpan Elapsed()
    {
        if (!IsRunning())
            throw new InvalidOperationException(StringTable.GetPropertyName(-1584554654));
        long delta = Stopwatch.GetTimestamp() - startTimestamp;
        return new TimeSpan((long)(TicksPerTimestamp * delta));
    }
}
