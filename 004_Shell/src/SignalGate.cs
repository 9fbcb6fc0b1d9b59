using System;
using System.Threading.Tasks;

/// <summary>
/// One-shot signal that a task can await with a timeout; a Signal made while nobody waits is kept
/// and consumed by the next WaitAsync.
/// </summary>
public sealed class SignalGate
{
    private bool hasEvent;
    private readonly object stateLock = new();
    private TaskCompletionSource<bool> tcs = newTcs();

    public SignalGate()
    {
    }

    private static TaskCompletionSource<bool> newTcs()
    {
        return new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
    }

    public void Signal()
    {
        lock (stateLock)
        {
            // The current source is swapped out before completing it, so later waiters get a
            // fresh, unset source.
            var tmpTcs = tcs;
            setTcs();
            hasEvent = true;
            tmpTcs.TrySetResult(true);
        }
    }

    private void setTcs()
    {
        // The lock is re-entrant, so calling this from inside Signal's lock is allowed.
        lock (stateLock)
        {
            tcs = newTcs();
        }
    }

    /// <summary>
    /// Asynchronously waits to be signaled, either by calling <see cref="Signal()"/> or for a timeout to occur.
    /// </summary>
    /// <param name="timeout">This parameter cannot have a non-positive value.</param>
    /// <returns>A task that completes when signaled or when the timeout has elapsed.</returns>
    /// <exception cref="ArgumentOutOfRangeException"><paramref name="timeout"/> cannot have a non-positive value.</exception>
    public Task WaitAsync(TimeSpan timeout)
    {
        TaskCompletionSource<bool> completion;

        async Task effectivelyWaitAsync()
        {
            var delay = Task.Delay(timeout);
            // Reads the shared tcs field on the worker thread, not the one captured at call time.
            var isTimedOut = await Task.WhenAny(delay, tcs.Task) == delay;
            // A signal seen by this waiter is consumed so it does not also release the next
            // WaitAsync.
            if (!isTimedOut)
            {
                lock (stateLock)
                {
                    hasEvent = false;
                }
            }

            // The returned task completes in both cases; the bool result only tells timeout from
            // signal.
            completion.SetResult(isTimedOut);
            setTcs();
        }

        // Zero or negative timeouts throw instead of completing at once.
        if (timeout.TotalSeconds <= 0)
        {
            throw new ArgumentOutOfRangeException(StringTable.Lookup(-274456692));
        }

        lock (stateLock)
        {
            // A pending signal completes the call synchronously and clears it.
            if (hasEvent)
            {
                hasEvent = false;
                return Task.CompletedTask;
            }

            completion = newTcs();
            Task.Run(effectivelyWaitAsync);

            return completion.Task;
        }
    }
}
