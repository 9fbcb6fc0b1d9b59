using System;
using System.Threading;

namespace Obvilin.Service.Shared
{
    /// <summary>
    /// Extension helpers that hand disposables and Rx subscriptions to a Lifetime, so they are
    /// released when it ends.
    /// </summary>
    public static class LifetimeExtensions
    {
        /// <summary>
        /// Adds the IDisposable to the lifetime to be disposed at the end.
        /// </summary>
        public static T DisposeWith<T>(this T disp, Lifetime lifetime) where T : IDisposable
        {
            // On a Forever or app lifetime this is dropped and never disposed; on AlreadyEnded it
            // is disposed at once, before the return.
            lifetime.DisposeAtEnd(disp);
            return disp;
        }
        /// <summary>
        /// Subscribes to the observable, disposed when the lifetime ends.
        /// </summary>
        public static void Subscribe<TObservable, TElement>(this TObservable source, Lifetime lifetime) where TObservable : IObservable<TElement>
        {
            // Each Subscribe overload hands its subscription to the lifetime, so the caller gets
            // nothing back and can only stop it by ending the lifetime.
            IDisposable disp = System.ObservableExtensions.Subscribe<TElement>(source);
            lifetime.DisposeAtEnd(disp);
        }
        /// <summary>
        /// Subscribes to the observable, disposed when the lifetime ends.
        /// </summary>
        public static void Subscribe<TObservable, TElement>(this TObservable source, Action<TElement> onNext, Lifetime lifetime) where TObservable : IObservable<TElement>
        {
            IDisposable disp = System.ObservableExtensions.Subscribe<TElement>(source, onNext);
            lifetime.DisposeAtEnd(disp);
        }
        /// <summary>
        /// Subscribes to the observable, disposed when the lifetime ends.
        /// </summary>
        public static void Subscribe<TObservable, TElement>(this TObservable source, Action<TElement> onNext, Action<Exception> onError, Lifetime lifetime) where TObservable : IObservable<TElement>
        {
            IDisposable disp = System.ObservableExtensions.Subscribe<TElement>(source, onNext, onError);
            lifetime.DisposeAtEnd(disp);
        }
        /// <summary>
        /// Subscribes to the observable, disposed when the lifetime ends.
        /// </summary>
        public static void Subscribe<TObservable, TElement>(this TObservable source, Action<TElement> onNext, Action onCompleted, Lifetime lifetime) where TObservable : IObservable<TElement>
        {
            IDisposable disp = System.ObservableExtensions.Subscribe<TElement>(source, onNext, onCompleted);
            lifetime.DisposeAtEnd(disp);
        }
        /// <summary>
        /// Subscribes to the observable, disposed when the lifetime ends.
        /// </summary>
        public static void Subscribe<TObservable, TElement>(this TObservable source, Action<TElement> onNext, Action<Exception> onError, Action onCompleted, Lifetime lifetime) where TObservable : IObservable<TElement>
        {
            IDisposable disp = System.ObservableExtensions.Subscribe<TElement>(source, onNext, onError, onCompleted);
            lifetime.DisposeAtEnd(disp);
        }
        /// <summary>
        /// Creates a lifetime that ends when the token is cancelled.
        /// </summary>
        public static Lifetime LifetimeUntil(this CancellationToken token)
        {
            // If the token is already cancelled, Register runs the callback at once and the
            // returned lifetime has already ended.
            return Lifetime.FromCancellationToken(token);
        }
        /// <summary>
        /// Creates a lifetime that ends when the token source is cancelled.
        /// </summary>
        public static Lifetime LifetimeUntil(this CancellationTokenSource tokenSource)
        {
            return Lifetime.FromCancellationToken(tokenSource.Token);
        }
    }
}
