namespace Obvilin.Service
{
    using System;
    using System.Linq;

    /// <summary>
    /// Keeps an event subscription that can be moved from one event hub instance to another.
    /// </summary>
    /// <typeparam name="THub">
    /// The type of the service interface behind which the event resided.
    /// </typeparam>
    /// <remarks>
    /// Call <see cref="MoveToNewHub"/> to cancel the current subscription and subscribe on another hub instance.
    /// </remarks>
    public class PersistentSubscription<THub>
        : IDisposable
        where THub : IServiceEventHub
    {
        private readonly Func<THub, IDisposable> _subscriptionAction;
        private readonly Action<PersistentSubscription<THub>> _disposeAction;
        /// <summary>
        /// Null until MoveToNewHub is first given a real hub.
        /// </summary>
        private IDisposable _currentDisposable = null;

        /// <summary>
        /// Creates a new persistent subscription manager.
        /// </summary>
        /// <param name="subscriptionAction">
        /// A function that takes an instance of <typeparamref name="THub"/> as a parameter and returns
        /// an <see cref="IDisposable"/> object which should allow cancelling the subscription.
        /// </param>
        /// <param name="disposeAction">
        /// An action that will be performed when this object is disposed.
        /// </param>
        public PersistentSubscription(Func<THub, IDisposable> subscriptionAction, Action<PersistentSubscription<THub>> disposeAction)
        {
            this._subscriptionAction = subscriptionAction;
            this._disposeAction = disposeAction;
        }

        /// <summary>
        /// Moves the subscription manager to a new event hub instance.
        /// </summary>
        public void MoveToNewHub(THub newHub)
        {
            // The old subscription is ended before the new one starts, so the two hubs never
            // deliver at the same time.
            if (_currentDisposable != null)
            {
                this._currentDisposable.Dispose();
            }

            // A null or default hub only unsubscribes; for a value-type hub, default compares
            // equal and is skipped.
            if (newHub != null && !newHub.Equals(default(THub)))
            {
                this._currentDisposable = this._subscriptionAction(newHub);
            }
        }

        public void Dispose()
        {
            // Unsubscribe first, then tell the owner, so the owner sees this object no longer
            // subscribed.
            this.MoveToNewHub(default(THub));
            this._disposeAction(this);
        }
    }
}
