#nullable enable
using System;
using System.Globalization;

/// <summary>
/// The access log's columns of an observation.
/// </summary>
public sealed partial class ObservationViewModel
{
    public string IPAddress => observation.IPAddress;

    public string Username => observation.Username;

    public string? CountryCode => observation.CountryCode;

    /// <summary>
    /// The detector type's display name.
    /// </summary>
    public string FriendlyType => model.GetDisplayName();

    /// <summary>
    /// The observation's time in the service's time zone (UTC when the zone is unknown).
    /// </summary>
    public string TimestampAsLocalTime
    {
        get
        {
            var zoned = new ZonedTimestamp(DateTime.SpecifyKind(observation.TimestampUTC, DateTimeKind.Utc), timeZoneId);
            return (zoned.GetTimestamp() + zoned.GetOffset().ToTimeSpan()).ToString(CultureInfo.CurrentCulture);
        }
    }

    public string GetDetectorKey() => model.Identifier;
}
