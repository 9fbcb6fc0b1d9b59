using System;
using System.Threading.Tasks;

/// <summary>
/// The clock the running service uses: the system's UTC time, and actions run on the thread pool
/// once their time has come.
/// </summary>
internal sealed class SystemClock : Clock
{
    public DateTime GetUtcTime() => DateTime.UtcNow;

    public void RunWhenDue(DateTime dueTime, Action action, string description)
    {
        var delay = dueTime - GetUtcTime();
        if (delay <= TimeSpan.Zero)
        {
            _ = Task.Run(action);
            return;
        }
        _ = Task.Delay(delay).ContinueWith(_ => action());
    }
}
