/// <summary>
/// Immutable record that pairs a ZonedTimestamp with a TimeService instance.
/// </summary>
internal sealed record TimeDetails(ZonedTimestamp First, TimeService Second);
