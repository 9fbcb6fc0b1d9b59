using System;
using System.ComponentModel;
using System.Globalization;
using System.Threading;
using Obvilin.Console.Windows.Controls;

/// <summary>
/// Leaf showing a nullable number; Update pushes new values and refreshes the Value binding.
/// </summary>
internal sealed class NumericSettingItem : LeafTreeItem, IShapeComponentUpdater<long?>, INotifyPropertyChanged
{
    private readonly string key;
    private long? number;
    private PropertyChangedEventHandler propertyChanged;

    /// <summary>
    /// The in parameter is only read; the value is copied into the field.
    /// </summary>
    public NumericSettingItem(string a, in long? b)
    {
        key = a;
        number = b;
    }

    public override string Key
    {
        get
        {
            return key;
        }
    }

    public override string Value
    {
        get
        {
            // Invariant culture keeps output like 1234567 free of group separators on any locale.
            if (number.HasValue)
            {
                return number.Value.ToString(CultureInfo.InvariantCulture);
            }
            // Null shows as this placeholder instead of an empty cell.
            return "n/a";
        }
    }

    public void Update(long? a)
    {
        number = a;
        // Only Value is raised, since Key never changes after construction.
        OnPropertyChanged("Value");
    }

    /// <summary>
    /// Same compare-and-swap loop as in TreeItemBase, repeated here because this type keeps its own
    /// handler field.
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged
    {
        add
        {
            PropertyChangedEventHandler a = propertyChanged;
            PropertyChangedEventHandler b;
            do
            {
                b = a;
                PropertyChangedEventHandler c = (PropertyChangedEventHandler)Delegate.Combine(b, value);
                a = Interlocked.CompareExchange(ref propertyChanged, c, b);
            }
            while ((object)a != b);
        }
        remove
        {
            PropertyChangedEventHandler a = propertyChanged;
            PropertyChangedEventHandler b;
            do
            {
                b = a;
                PropertyChangedEventHandler c = (PropertyChangedEventHandler)Delegate.Remove(b, value);
                a = Interlocked.CompareExchange(ref propertyChanged, c, b);
            }
            while ((object)a != b);
        }
    }

    [RaisesChange]
    protected void OnPropertyChanged(string a)
    {
        // Null-conditional reads the field once, so a racing unsubscribe cannot cause a null call.
        propertyChanged?.Invoke(this, new PropertyChangedEventArgs(a));
    }
}
