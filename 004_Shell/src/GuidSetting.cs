/*
 * A tree leaf that shows a named, optional Guid as text. Value gives the Guid's default string
 * form, or a fixed table string when there is no Guid. Update replaces the Guid and raises
 * PropertyChanged with a name taken from the string table, so bound views read the new text.
 */
using System;
using System.Linq;
using System.ComponentModel;
using Obvilin.Console.Windows.Controls;

/// <summary>
/// A setting that holds an optional identifier
/// </summary>
internal sealed class GuidSetting : LeafTreeItem, IShapeComponentUpdater<Guid?>, INotifyPropertyChanged
{
    private readonly string key;
    private Guid? value;
    public GuidSetting(string a, in Guid? b)
    {
        this.key = a;
        this.value = b;
    }
    public override string Key
    {
        get => this.key;
    }
    public override string? Value
    {
        get
        {
            if (this.value.HasValue) { return this.value.Value.ToString(); }
            else
            {
                return StringTable.Lookup(-274397226);
            }
        }
    }
    public void Update(Guid? a)
    {
        this.value = a;
        // The text is computed on each read of Value, so this notification is all a view needs to
        // refresh.
        this.RaisePropertyChanged(StringTable.Lookup(-274348573));
    }
    public event PropertyChangedEventHandler? PropertyChanged;
    [RaisesChange]
    protected void RaisePropertyChanged(string a)
    {
        this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(a));
    }
}
