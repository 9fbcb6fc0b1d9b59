using System;
using System.ComponentModel;
using System.Reactive.Linq;
using Obvilin.Service.Shared;

/// <summary>
/// A data tree row for a group property that changes (bool?): the current three-state value, with TriStateSetting's markers.
/// </summary>
internal sealed class BoolStatusItem : LeafTreeItem, INotifyPropertyChanged
{
    private readonly string key;
    private readonly ICurrentValue<bool?> observable;

    public BoolStatusItem(string key, ICurrentValue<bool?> observable)
    {
        this.key = key;
        this.observable = observable;
        ((IObservable<bool?>)observable).ObserveOnDispatcher().Subscribe(_ => RaisePropertyChanged(nameof(Value)));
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
            return value switch { false => "˅", true => "˄", null => "–" };
        }
    }
}
