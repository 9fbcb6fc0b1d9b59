using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Linq;
using DynamicData;
using Obvilin.Console.Windows.Controls;
using Obvilin.Service.Shared;
using Obvilin.Service.Shared.BlipData;

/// <summary>
/// A data tree row for a keyed collection of a group: one child per item (ObjectPropertiesNode), in
/// key order, rebuilt on each change of the collection.
/// </summary>
internal sealed class BlipClientTreeItem<TShape, TKey> : BlipElementAsTreeListViewItem, INotifyPropertyChanged
    where TShape : IBlipDataKeyShape<TShape, TKey>
{
    private readonly string key;
    private readonly ObservableCollection<BlipElementAsTreeListViewItem> kids = new ObservableCollection<BlipElementAsTreeListViewItem>();

    public BlipClientTreeItem(string key, BlipClientKeyedCollection<TShape, TKey> collection)
    {
        this.key = key;
        collection.ObservableCache.Connect().ObserveOnDispatcher().Subscribe(_ => UpdateKids(collection));
    }

    private void UpdateKids(BlipClientKeyedCollection<TShape, TKey> collection)
    {
        kids.Clear();
        foreach (var item in collection.ObservableCache.KeyValues.OrderBy(pair => pair.Key))
        {
            kids.Add(new ObjectPropertiesNode<TShape>(item.Key!.ToString()!, (IComparable)(object)item.Key!, item.Value));
        }
        RaisePropertyChanged(nameof(Value));
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    [RaisesChange]
    protected void RaisePropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    public override bool HasKids => true;

    public override ObservableCollection<BlipElementAsTreeListViewItem> Kids => kids;

    public override string Key => key;

    public override string? Value => CountExtensions.FormatCount(kids.Count, StringTable.Lookup(-274397186), StringTable.Lookup(-274397205), StringTable.Lookup(-274397673));
}
