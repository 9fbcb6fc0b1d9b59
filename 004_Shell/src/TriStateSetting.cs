using Obvilin.Console.Windows.Controls;

using System.ComponentModel;

using System.Windows;

/// <summary>
/// Tree leaf that shows a nullable boolean as a single glyph and tells bindings when that glyph
/// changes.
/// </summary>
internal sealed class TriStateSetting : LeafTreeItem, IShapeComponentUpdater<bool?>, INotifyPropertyChanged
{
    private readonly string key;
    private bool? state;
    public TriStateSetting(string key, in bool? state)
    {
        this.key = key;
        this.state = state;
    }

    public override string Key => key;
    /// <summary>
    /// false shows "˅", true shows "˄", and null shows "–".
    /// </summary>
    public override string Value => state switch
    {
        false => "˅".ToString(),
        true => "˄".ToString(),
        null => "–".ToString()
    };
    public void Update(bool? value)
    {
        state = value;
        // The change is reported for Value, because bindings read the derived glyph rather than
        // the stored state.
        RaisePropertyChanged(nameof(Value));
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    [RaisesChange]
    protected void RaisePropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
