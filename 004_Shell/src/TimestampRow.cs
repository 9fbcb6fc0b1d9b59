using System;
using System.ComponentModel;
using System.Reactive.Linq;
using Obvilin.Service.Shared;

internal sealed class TimestampRow
    : LeafTreeItem
    , INotifyPropertyChanged
{
    /// <summary>
    /// Returned as Key and shown unchanged.
    /// </summary>
    private readonly string obvilinIdString;
    private readonly ICurrentValue<DateTime?> observable;

    public TimestampRow(string obvilinIdString, ICurrentValue<DateTime?> observable)
    {
        this.obvilinIdString = obvilinIdString;
        this.observable = observable;
        ((IObservable<DateTime?>)observable).ObserveOnDispatcher().Subscribe(observableDateTime_NotifyCurrentValue);
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    [RaisesChange]
    protected void RaisePropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    public override string Key => obvilinIdString;

    /// <summary>
    /// A null timestamp falls back to a fixed text instead of an empty cell.
    /// </summary>
    public override string? Value => observable.Value?.ToString(StringTable.Lookup(-274359075)) ?? StringTable.Lookup(-274397226);

    private void observableDateTime_NotifyCurrentValue(DateTime? value) => RaisePropertyChanged(StringTable.Lookup(-274348573));
}
