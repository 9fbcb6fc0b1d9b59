using System;

/// <summary>
/// The service's source of the current UTC time and its way to run an action at a given time.
/// </summary>
internal interface Clock
{
    DateTime GetUtcTime();

    void RunWhenDue(DateTime dueTime, Action action, string description);

    DateTime Now() => GetUtcTime();

    DateTime GetNow() => GetUtcTime();

    DateTime UtcNow => GetUtcTime();

    DateTime GetUtcNow() => GetUtcTime();

    void Schedule(DateTime dueTime, Action action, string description) => RunWhenDue(dueTime, action, description);

    void ScheduleAt(DateTime dueTime, Action action, string description) => RunWhenDue(dueTime, action, description);
}
