using System;

internal static class BnnSchedulingExtensions
{
    public static void ScheduleAfter(this Clock scheduler, TimeSpan duration, Action action, string context)
    {
        // Reads the clock once so the due time is exactly now plus duration on that clock.
        var now = scheduler.Now();
        scheduler.Schedule(now + duration, action, context);
    }
}
