using System;
using System.ComponentModel;
using Obvilin.Console.Windows.Controls;

/// <summary>
/// A data tree row for a property of a shape (DateTime?), read once and then updated by the shape's
/// node (ObjectPropertiesNode): the time, formatted as TimestampRow formats it.
/// </summary>
internal sealed class NullableDateTimeItem : LeafTreeItem, IShapeComponentUpdater<DateTime?>, INotifyPropertyChanged
{
    private readonly string key;
    private DateTime? value;

    public NullableDateTimeItem(string key, in DateTime? value)
    {
        this.key = key;
        this.value = value;
    }

    public override string Key => key;

    public override string? Value => value?.ToString(StringTable.Lookup(-274359075)) ?? StringTable.Lookup(-274397226);

    public void Update(DateTime? value)
    {
        this.value = value;
        RaisePropertyChanged(nameof(Value));
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    [RaisesChange]
    protected void RaisePropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
