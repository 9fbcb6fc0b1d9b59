#nullable enable
using System.Collections.Generic;
using Obvilin.Service.Shared;

public sealed partial class ObservableItemsHolder
{
    /// <summary>
    /// Each new list of items is announced as a change of DescendantItems (the tree's children of
    /// this root); the subscription ends with the scope, or at Dispose.
    /// </summary>
    public ObservableItemsHolder(ICurrentValue<IReadOnlyList<ObservationViewModel>> items, Lifetime? scope)
    {
        m_items = items;
        m_subscription = System.ObservableExtensions.Subscribe(items, _ => OnPropertyChanged(nameof(DescendantItems)));
        scope?.AtEnd(Dispose);
    }

    public IReadOnlyList<ObservationViewModel> DescendantItems => m_items.Value;
}
