/*
 * Copies a task's outcome into a TaskCompletionSource once the task finishes: its result, its
 * cancellation, or the fault's inner exceptions.
 */
using System.Threading.Tasks;

public static class TaskCompletionExtensions {
    public static void BindTo<T>(this TaskCompletionSource<T> target, Task<T> source) {
        source.ContinueWith(OnCompleted);
        void OnCompleted(Task<T> task) {
            // The Try* calls leave the target unchanged if something else has already completed
            // it.
            if (task.IsCompletedSuccessfully) {
                target.TrySetResult(task.Result);
            } else if (task.IsCanceled) {
                target.TrySetCanceled();
            } else if (task.IsFaulted) {
                target.TrySetException(task.Exception!.InnerExceptions);
            }
        }
    }
}
