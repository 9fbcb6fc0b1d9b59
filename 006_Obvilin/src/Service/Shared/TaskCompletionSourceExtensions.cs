/*
 * Copies a task's outcome onto a TaskCompletionSource once the task finishes: its result, its
 * cancellation or its exceptions.
 */
using System;
using System.Threading.Tasks;

namespace Obvilin.Service.Shared
{
    public static class TaskCompletionSourceExtensions
    {
        public static void Propagate<T>(this TaskCompletionSource<T> source, Task<T> task)
        {
            task.ContinueWith(t =>
            {
                if (t.IsCompletedSuccessfully)
                {
                    // The Try setters leave a source that is already completed unchanged instead
                    // of throwing.
                    source.TrySetResult(t.Result);
                }
                else if (t.IsCanceled)
                {
                    source.TrySetCanceled();
                }
                else if (t.IsFaulted)
                {
                    // Passes the inner exceptions from t.Exception, not the AggregateException.
                    source.TrySetException(t.Exception.InnerExceptions);
                }
            });
        }
    }
}
