using System;
using System.ComponentModel;
using System.Reactive.Linq;
using Obvilin.Service.Shared;

/// <summary>
/// A data tree row for a group property that changes (byte[]): the current data's length, as BinaryPayloadItem shows it.
/// </summary>
internal sealed class ByteArrayItem : LeafTreeItem, INotifyPropertyChanged
{
    private readonly string key;
    private readonly ICurrentValue<byte[]> observable;

    public ByteArrayItem(string key, ICurrentValue<byte[]> observable)
    {
        this.key = key;
        this.observable = observable;
        ((IObservable<byte[]>)observable).ObserveOnDispatcher().Subscribe(_ => RaisePropertyChanged(nameof(Value)));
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
            return value != null ? $"{value.Length} bytes" : "No data";
        }
    }
}
