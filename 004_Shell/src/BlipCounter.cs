/*
 * Tracks a read-only collection of FontTheme items in two ways. The first is a counter that rises
 * by one on each collection change notification. The second is a count built from every item's
 * GetLevels value through SumOf. The change handler is attached in the constructor and detached
 * when the supplied lifetime ends, so the counter stops moving after that.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using DynamicData;
using DynamicData.Binding;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Obvilin.Service.Shared;

public sealed class BlipCounter {
    private readonly MutableCurrentValue<int> counter;
    private readonly ICurrentValue<int> count;
    private readonly ReadOnlyObservableCollection<FontTheme> blips;
    public BlipCounter(ReadOnlyObservableCollection<FontTheme> blips, Lifetime lifetime) {
        this.blips = blips;
        counter = new MutableCurrentValue<int>(0, lifetime);
        INotifyCollectionChanged source = blips;
        source.CollectionChanged += OnCollectionChanged;
        lifetime.AtEnd(Unsubscribe);
        void Unsubscribe() {
            source.CollectionChanged -= OnCollectionChanged;
        }

        count = DynamicData.ObservableListEx.ToCollection(blips.ToObservableChangeSet()).SumOf(SelectCount);
        ICurrentValue<int> SelectCount(FontTheme blip) {
            return blip.GetLevels();
        }
    }
    public ICurrentValue<int> GetCounter() {
        return counter.CurrentValue;
    }
    /// <summary>
    /// Every change kind (add, remove, replace, move, reset) adds exactly one, so the value counts
    /// notifications, not items; two separate adds then one remove gives 3.
    /// </summary>
    private void OnCollectionChanged(object? sender, NotifyCollectionChangedEventArgs? args) {
        counter.Update(counter.Value + 1);
    }
    public ICurrentValue<int> GetCount() {
        return count;
    }
    public ReadOnlyObservableCollection<FontTheme> GetBlips() {
        return blips;
    }
}
