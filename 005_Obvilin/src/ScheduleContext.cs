using System;

/// <summary>
/// The clock a scheduled wait runs against: the current UTC time, and a wait of a given length.
/// </summary>
internal interface ScheduleContext
{
    DateTime GetUtcNow();

    void Delay(TimeSpan duration);
}
