using System;
using System.ComponentModel;
using System.Reactive.Linq;
using Obvilin.Service.Shared;

/// <summary>
/// A data tree row for a group property that changes (Guid?): the current identifier, with GuidSetting's placeholder for none.
/// </summary>
internal sealed class NullableGuidProperty : LeafTreeItem, INotifyPropertyChanged
{
    private readonly string key;
    private readonly ICurrentValue<Guid?> observable;

    public NullableGuidProperty(string key, ICurrentValue<Guid?> observable)
    {
        this.key = key;
        this.observable = observable;
        ((IObservable<Guid?>)observable).ObserveOnDispatcher().Subscribe(_ => RaisePropertyChanged(nameof(Value)));
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    [RaisesChange]
    protected void RaisePropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    public override string Key => key;

    public override string? Value
    {
        get
        {
            var value = observable.Value;
            return value.HasValue ? value.Value.ToString() : StringTable.Lookup(-274397226);
        }
    }
}
