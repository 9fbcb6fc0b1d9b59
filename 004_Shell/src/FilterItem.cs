using System.ComponentModel;
using System.Globalization;

/// <summary>
/// One checkable value of a check filter; IsChecked raises PropertyChanged when it changes.
/// </summary>
internal sealed class FilterItem : INotifyPropertyChanged
{
    private readonly NamedValue value;
    private bool isChecked;

    public FilterItem(NamedValue value)
    {
        this.value = value;
    }

    public string Value => value.Value;

    /// <summary>
    /// The label, or the value when there is none.
    /// </summary>
    public string Name => value.Label ?? value.Value;

    public long ValueAsLong => long.Parse(value.Value, CultureInfo.InvariantCulture);

    public bool IsChecked
    {
        get => isChecked;
        set
        {
            if (isChecked != value)
            {
                isChecked = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsChecked)));
            }
        }
    }

    public event PropertyChangedEventHandler? PropertyChanged;
}
