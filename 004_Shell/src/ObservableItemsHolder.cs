/*
 * Exposes a current list of observation view models, raises PropertyChanged for named properties,
 * and releases its held subscription on Dispose.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Obvilin.Service.Shared;

#nullable enable
public sealed partial class ObservableItemsHolder : INotifyPropertyChanged, IDisposable
{
    // Fields
    private ICurrentValue<IReadOnlyList<ObservationViewModel>> m_items;

    private readonly IDisposable m_subscription;

    public ICurrentValue<IReadOnlyList<ObservationViewModel>> Items => m_items;

    public event PropertyChangedEventHandler? PropertyChanged;

    [RaisesChange]
    protected void OnPropertyChanged(string propertyName)
    {
        // The handler is read once through the null-conditional call, so a change raised with no
        // subscribers does nothing.
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    public void Dispose()
    {
        m_subscription.Dispose();
    }
}
