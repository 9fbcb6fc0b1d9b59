using System;
using System.ComponentModel;
using System.Reactive.Linq;
using Obvilin.Service.Shared;

/// <summary>
/// A data tree row for a group property that changes (string): the current text.
/// </summary>
internal sealed class StringItem : LeafTreeItem, INotifyPropertyChanged
{
    private readonly string key;
    private readonly ICurrentValue<string> observable;

    public StringItem(string key, ICurrentValue<string> observable)
    {
        this.key = key;
        this.observable = observable;
        ((IObservable<string>)observable).ObserveOnDispatcher().Subscribe(_ => RaisePropertyChanged(nameof(Value)));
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
            return observable.Value;
        }
    }
}
