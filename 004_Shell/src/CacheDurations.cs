/*
 * Supplies three fixed cache lifetimes (one minute, five days and 730 days), each built once when
 * the type initializes and returned unchanged by its matching getter.
 */
using System;
using System.Collections.Concurrent;

public static class CacheDurations
{
    private static readonly TimeSpan shortLifetime = TimeSpan.FromMinutes(1d);
    private static readonly TimeSpan mediumLifetime = TimeSpan.FromDays(5d);
    private static readonly TimeSpan longLifetime = TimeSpan.FromDays(730d);

    public static TimeSpan GetShortLifetime()
    {
        return CacheDurations.shortLifetime;
    }

    public static TimeSpan GetMediumLifetime()
    {
        return CacheDurations.mediumLifetime;
    }

    public static TimeSpan GetLongLifetime()
    {
        return CacheDurations.longLifetime;
    }
}
