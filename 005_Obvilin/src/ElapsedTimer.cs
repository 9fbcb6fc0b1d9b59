using System;
using System.Diagnostics;

/// <summary>
/// Measures the time since it was started.
/// </summary>
public sealed class ElapsedTimer
{
    private readonly Stopwatch stopwatch;

    private ElapsedTimer()
    {
        stopwatch = Stopwatch.StartNew();
    }

    public static ElapsedTimer StartNew() => new ElapsedTimer();

    public TimeSpan Elapsed() => stopwatch.Elapsed;
}
