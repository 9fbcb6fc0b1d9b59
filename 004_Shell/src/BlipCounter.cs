using System.Collections.ObjectModel;
using System.Collections.Specialized;
using DynamicData;
using DynamicData.Binding;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

/// <summary>
/// Holds two different numbers. counter counts collection change events, and count sums each blip's
/// GetCount.
/// </summary>
public sealed class BlipCounter {
    private readonly ObservableValue3<int> counter;
    private readonly ObservableValue<int> count;
    private readonly ReadOnlyObservableCollection<BlipSummary> blips;
    public BlipCounter(ReadOnlyObservableCollection<BlipSummary> blips, ScopeLifetime lifetime) {
        this.blips = blips;
        counter = new ObservableValue3<int>(0, lifetime);
        INotifyCollectionChanged source = blips;
        // Every change event, including removes and resets, adds one, so counter is not the number
        // of items.
        source.CollectionChanged += OnCollectionChanged;
        // The handler is detached when the lifetime is disposed. Until then the collection holds a
        // reference to this instance.
        lifetime.AddDisposeAction(Unsubscribe);
        void Unsubscribe() {
            source.CollectionChanged -= OnCollectionChanged;
        }

        count = DynamicData.ObservableListEx.ToCollection(blips.ToObservableChangeSet()).SumOf(SelectCount);
        ObservableValue<int> SelectCount(BlipSummary blip) {
            return blip.GetCount();
        }
    }
    public ObservableValue<int> GetCounter() {
        // Callers get a read-only view and only OnCollectionChanged updates it.
        return counter.AsObservable();
    }
    private void OnCollectionChanged(object? sender, NotifyCollectionChangedEventArgs? args) {
        counter.Update(counter.Value + 1);
    }
    public ObservableValue<int> GetCount() {
        return count;
    }
    public ReadOnlyObservableCollection<BlipSummary> GetBlips() {
        return blips;
    }
}
