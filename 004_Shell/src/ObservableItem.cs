/// <summary>
/// Wraps a value together with a checked flag for data binding. Every set of Item or IsChecked
/// raises PropertyChanged with that property's name. Set stores the value first and then notifies,
/// and it raises the event even when the new value equals the old one. With no subscribers, the
/// value is only stored.
/// </summary>
public sealed class ObservableItem<T> : System.ComponentModel.INotifyPropertyChanged
{
    private T item = default!;
    private bool isChecked;

    public ObservableItem()
    {
    }

    public ObservableItem(T item, bool isChecked = default)
    {
        this.item = item;
        this.isChecked = isChecked;
    }

    public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;

    public T Item
    {
        get => this.item;
        set => this.Set(ref this.item, value, nameof(this.Item));
    }

    public bool IsChecked
    {
        get => this.isChecked;
        set => this.Set(ref this.isChecked, value, nameof(this.IsChecked));
    }

    private void Set<TValue>(ref TValue storage, TValue value, string propertyName)
    {
        storage = value;
        var handler = this.PropertyChanged;
        if (handler is not null)
        {
            var eventArgs = new System.ComponentModel.PropertyChangedEventArgs(propertyName);
            handler(this, eventArgs);
        }
    }
}
