/*
 * Runs a callback whenever a read-only observable collection raises CollectionChanged, and also
 * whenever RaiseChanged is called. The constructor subscribes at once. It adds to the given
 * CompositeDisposable an action that unsubscribes and then runs the second callback, so disposing
 * the composite ends the watching.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Reactive.Disposables;

/// <summary>
/// Watches a read-only collection and reports each of its changes
/// </summary>
internal sealed class CollectionWatcher<T>
{
    private readonly ReadOnlyObservableCollection<T> collection;
    private readonly Action reflect;
    private readonly Action freed;
    public CollectionWatcher(ReadOnlyObservableCollection<T> a, CompositeDisposable b, Action c, Action e)
    {
        this.collection = a; INotifyCollectionChanged _a = a;
        _a.CollectionChanged += this.Collection_CollectionChanged;
        this.freed = e;
        Disposable.Create(() =>
        {
            _a.CollectionChanged -= this.Collection_CollectionChanged;
            this.freed();
        }).DisposeWith(b);
        this.reflect = c;
    }
    private void Collection_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        this.reflect();
    }
    public void RaiseChanged()
    {
        this.reflect();
    }
}
