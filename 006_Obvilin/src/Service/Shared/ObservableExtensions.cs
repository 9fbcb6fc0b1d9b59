/*
 * Subscription helpers built on lifetimes and Observable.Create. SubscribeWithLifetime gives each
 * item a fresh sub-lifetime and disposes the previous item's sub-lifetime before the new item's
 * work starts. DoOnSubscribe runs callbacks as each subscription starts and as it is disposed, and
 * its second form tags both calls with a shared counter.
 */
using System;
using System.Threading;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace Obvilin.Service.Shared
{
    public static class ObservableExtensions
    {
        /// Like Subscribe, except the onNext operation also takes a lifetime. Use this to (for example) start a per-item task
        /// or asynchronous operation, having that item's Lifetime be destroyed if the outer subscription is destroyed. 
        public static IDisposable SubscribeWithLifetime<T>(this IObservable<T> obs, Action<T, Lifetime> onNext)
        {
            // The returned handle is a private root under Forever, and the subscription is
            // attached to it, so disposing the handle ends the subscription. The first
            // previousItemLifetime is a placeholder that the first item disposes.
            var resolvedLifetime = Lifetime.Forever.SubLifetime();
            var previousItemLifetime = resolvedLifetime.SubLifetime();

            var subscription = obs.Subscribe(item =>
            {
                var itemLifetime = resolvedLifetime.SubLifetime();
                // Disposing the old item's lifetime before onNext means that, for items a then b,
                // a's lifetime has ended by the time b's work begins.
                previousItemLifetime.Dispose();
                onNext(item, itemLifetime);
                previousItemLifetime = itemLifetime;
            });

            resolvedLifetime.DisposeAtEnd(subscription);

            return resolvedLifetime;
        }

        public static void SubscribeWithLifetime<T>(this IObservable<T> obs, Action<T, Lifetime> onNext, Lifetime lifetime)
        {
            var resolvedLifetime = lifetime;
            var previousItemLifetime = resolvedLifetime.SubLifetime();

            IDisposable subscription = obs.Subscribe(item =>
            {
                var itemLifetime = resolvedLifetime.SubLifetime();
                previousItemLifetime.Dispose();
                onNext(item, itemLifetime);
                previousItemLifetime = itemLifetime;
            });

            // When the caller's lifetime ends, the last item's lifetime is disposed before the
            // subscription is.
            resolvedLifetime.AtEnd(() =>
            {
                previousItemLifetime.Dispose();
                subscription.Dispose();
            });
        }

        private static long _counter = 5000;
        public static IObservable<T> DoOnSubscribe<T>(this IObservable<T> obs, Action onSubscribe, Action onDispose)
        {
            return Observable.Create<T>((observer) =>
            {
                onSubscribe();
                var disp = obs.Subscribe(el => observer.OnNext(el), err => observer.OnError(err), () => observer.OnCompleted());

                return () =>
                {
                    onDispose();
                    disp.Dispose();
                };
            });
        }
        
        public static IObservable<T> DoOnSubscribe<T>(this IObservable<T> obs, Action<long> onSubscribe, Action<long> onDispose)
        {
            return Observable.Create<T>((observer) =>
            {
                // _counter is static, so ids are unique across every observable and subscription
                // in the process; the same id goes to onSubscribe and onDispose so the two calls
                // can be matched.
                long incr = Interlocked.Increment(ref _counter);
                onSubscribe(incr);
                var disp = obs.Subscribe(el => observer.OnNext(el), err => observer.OnError(err), () => observer.OnCompleted());

                return () =>
                {
                    onDispose(incr);
                    disp.Dispose();
                };
            });
        }
    }
}
