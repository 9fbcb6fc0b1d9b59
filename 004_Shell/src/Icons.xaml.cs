/*
 * Exposes data to the view through two small types. ItemListViewModel offers a current list of
 * highlightable items and raises PropertyChanged when that list changes, and disposing it releases
 * its held subscription. NamedValueGroups pairs a name with a dictionary of enumerated value
 * groups, fixed at construction and read through two getters.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel;
using Obvilin.BlipData.Common;
using Obvilin.Service.Shared;

sealed class ItemListViewModel : INotifyPropertyChanged, IDisposable
{
    private ICurrentValue<IReadOnlyList<HighlightableItem>> _Items;
    private readonly IDisposable _sub;
    public ICurrentValue<IReadOnlyList<HighlightableItem>> Items => _Items;
    public event PropertyChangedEventHandler? PropertyChanged;
    [RaisesChange]
    protected void RaisePropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    public void Dispose() => _sub.Dispose();
    /// <summary>
    /// The new list is ignored and only a change notification is raised, under a property name from
    /// the string table, so listeners must re-read Items.
    /// </summary>
    private void OnItemsChanged(IReadOnlyList<HighlightableItem> items) => RaisePropertyChanged(StringTable.Lookup(-274366815));
}

public sealed class NamedValueGroups
{
    private readonly string _Name;
    private readonly ImmutableDictionary<string, EnumeratedValueGroup> _ValueGroups;
    public NamedValueGroups(string name, ImmutableDictionary<string, EnumeratedValueGroup> valueGroups)
    {
        _Name = name;
        _ValueGroups = valueGroups;
    }
    public string GetName() => _Name;
    public ImmutableDictionary<string, EnumeratedValueGroup> GetValueGroups() => _ValueGroups;
}
