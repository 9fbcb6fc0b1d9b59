/*
 * Clock fixed at one UTC instant that starts an action on the thread pool only if its due time is
 * not later than that instant.
 */
using System;
using System.Threading.Tasks;

internal sealed class DeferredUtcAction : Clock
{
    private readonly DateTime utcNow;

    public DeferredUtcAction(in DateTime utcNow)
    {
        // Rejects Local and Unspecified kinds, so RunWhenDue compares UTC values only.
        if (utcNow.Kind != DateTimeKind.Utc)
            throw new ArgumentException(StringTable.GetPropertyName(-1584656803));
        this.utcNow = utcNow;
    }

    public DateTime GetUtcTime() => utcNow;

    public void RunWhenDue(DateTime dueTime,
        Action action,
        string description)
    {
        DateTime now = GetUtcTime();
        // The clock never advances, so a due time after the fixed instant never fires; the started
        // task is not awaited.
        if (dueTime <= now) _ = Task.Run(action);
    }
}
