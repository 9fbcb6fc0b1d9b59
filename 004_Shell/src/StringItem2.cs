using System;
using System.ComponentModel;
using Obvilin.Console.Windows.Controls;

/// <summary>
/// A data tree row for a property of a shape (string), read once and then updated by the shape's
/// node (ObjectPropertiesNode): the text.
/// </summary>
internal sealed class StringItem2 : LeafTreeItem, IShapeComponentUpdater<string>, INotifyPropertyChanged
{
    private readonly string key;
    private string value;

    public StringItem2(string key, in string value)
    {
        this.key = key;
        this.value = value;
    }

    public override string Key => key;

    public override string? Value => value;

    public void Update(string value)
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
