/*
 * Pairs a DateTime with a tz database zone id and resolves both the zone and its UTC offset once,
 * in the constructor. The getters return those cached values, and an unknown id falls back to UTC.
 */
using System;
using NodaTime;

public sealed class ZonedTimestamp
{
    private readonly DateTime timestamp;
    private readonly string zoneId;
    private readonly DateTimeZone timeZone;
    private readonly Offset offset;
    public
    ZonedTimestamp(
        DateTime timestamp,
        string zoneId
    )
    {
        this.timestamp = timestamp;
        this.zoneId = zoneId;
        timeZone =
            DateTimeZoneProviders.Tzdb.GetZoneOrNull(GetZoneId())
                ??
            DateTimeZone.Utc;
        // Instant.FromDateTimeUtc requires DateTimeKind.Utc. For example, a July UTC time with
        // zone Europe/London gives an offset of +01.
        offset =
            GetTimeZone().GetUtcOffset(
                Instant.FromDateTimeUtc(
                    GetTimestamp()
                )
            );
    }

    public DateTime GetTimestamp() => timestamp;
    public string GetZoneId() => zoneId;
    public DateTimeZone GetTimeZone() => timeZone;
    public Offset GetOffset() => offset;
}
