using System;
using ActiproSoftware.Windows.Data.Filtering;

/// <summary>
/// The country pickers' search: an item passes when its search text holds the typed text.
/// </summary>
public sealed class SearchTextFilter : DataFilter
{
    public void SetIsCaseSensitive(bool value)
    {
        IsCaseSensitive = value;
    }

    public void SubscribeFilterChanged(EventHandler handler)
    {
        FilterChanged += handler;
    }
}
