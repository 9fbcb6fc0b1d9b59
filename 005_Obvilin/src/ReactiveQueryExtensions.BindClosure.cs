using System;

public static partial class ReactiveQueryExtensions
{
    private sealed partial class BindClosure<TOriginal, TSelected>
    {
        private IDisposable selectedSubscription;

        /// <summary>
        /// Follows the observable the selector picks for the new source value.
        /// </summary>
        public void OnSourceChanged(TOriginal value)
        {
            selectedSubscription?.Dispose();
            StateObservable<TSelected>? selected = Selector(value);
            if (selected is null)
            {
                selectedSubscription = null;
                Result.Update(default!);
            }
            else selectedSubscription = selected.Subscribe(Result.Update);
        }
    }
}
