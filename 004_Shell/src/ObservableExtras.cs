/*
 * Rx helpers for subscription lifetimes. SubscribeScoped gives each value its own child
 * ScopeLifetime and disposes the previous one when the next value arrives. CreateBracket runs open
 * and close actions around every subscription, optionally tagging each subscription with a
 * process-wide sequence number.
 */
using System;
using System.Reactive.Linq;
using System.Threading;

public static class ObservableExtras
{
    /// <summary>
    /// Shared by every numbered bracket. Because Interlocked.Increment returns the incremented
    /// value, the first id handed out is 5001.
    /// </summary>
    private static long bracketCounter = 5000;

    public static IDisposable SubscribeScoped<T>(this IObservable<T> source, Action<T, ScopeLifetime> onScopeChanged)
    {
        // The initial child scope exists only so that the first value has something to dispose.
        ScopeLifetime scope = ScopeLifetime.GetGlobal().CreateChild(), currentScope = scope.CreateChild();
        var subscription = source.Subscribe(value =>
        {
            // The new scope is created before the old one is disposed. The handler runs with the
            // new scope, and only then does the new scope become current.
            var nextScope = scope.CreateChild();
            currentScope.Dispose();
            onScopeChanged(value, nextScope);
            currentScope = nextScope;
        });
        scope.Track(subscription);
        return scope;
    }

    /// <summary>
    /// Unlike the first overload, the caller owns the scope. Its dispose action ends both the
    /// latest child scope and the subscription.
    /// </summary>
    public static void SubscribeScoped<T>(this IObservable<T> source, Action<T, ScopeLifetime> onScopeChanged, ScopeLifetime scope)
    {
        var currentScope = scope.CreateChild();
        var subscription = source.Subscribe(value =>
        {
            var nextScope = scope.CreateChild();
            currentScope.Dispose();
            onScopeChanged(value, nextScope);
            currentScope = nextScope;
        });
        scope.AddDisposeAction(() =>
        {
            currentScope.Dispose();
            subscription.Dispose();
        });
    }

    public static IObservable<T> CreateBracket<T>(this IObservable<T> source, Action onOpen, Action onClose)
        => Observable.Create<T>(observer =>
        {
            // Runs once per subscriber, before the source is subscribed.
            onOpen();
            var subscription = source.Subscribe(value =>
            {
                observer.OnNext(value);
            }, ((Exception error) =>
            {
                observer.OnError(error);
            }), (() =>
            {
                observer.OnCompleted();
            }));

            return () =>
            {
                // The close action runs before the source subscription is torn down.
                onClose();
                subscription.Dispose();
            };
        });

    public static IObservable<T> CreateBracket<T>(this IObservable<T> source, Action<long> onOpenNumbered, Action<long> onCloseNumbered)
        => Observable.Create<T>(observer =>
        {
            // Gives this subscription an id that is distinct from every other, even when
            // subscriptions happen concurrently. The same id is passed to both the open and the
            // close action.
            var sequenceNumber = Interlocked.Increment(ref bracketCounter);
            onOpenNumbered(sequenceNumber);
            var subscription = source.Subscribe(value =>
            {
                observer.OnNext(value);
            }, ((Exception error) =>
            {
                observer.OnError(error);
            }), (() =>
            {
                observer.OnCompleted();
            }));

            return () =>
            {
                onCloseNumbered(sequenceNumber);
                subscription.Dispose();
            };
        });
}
