/*
 * Wraps an ObservationViewModel with a highlight flag that views can bind to. The two Visibility
 * properties are computed from that flag on every read and have no setters. Bindings to them
 * refresh only through the change notifications that the Highlight setter raises.
 */
#nullable enable
using System.Linq;
using System.Windows;
using System.ComponentModel;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ReactiveUI;
using System.Runtime.CompilerServices;
using Obvilin.BlipData.Common;

internal sealed class HighlightableItem : global::System.ComponentModel.INotifyPropertyChanged
{
    private bool highlight;
    private readonly global::ObservationViewModel model;

    public event global::System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;

    public HighlightableItem(global::ObservationViewModel model)
    {
        this.model = model;
    }

    public global::ObservationViewModel Model
    {
        get
        {
            return this.model;
        }
    }

    public bool Highlight
    {
        get
        {
            return this.highlight;
        }
        set
        {
            // Assigning the current value returns early and raises nothing.
            if (value == this.highlight)
            {
                return;
            }
            this.highlight = value;
            // Three notifications follow each real change, one per looked-up name, in this fixed
            // order.
            this.RaisePropertyChanged(global::StringTable.Lookup(-274409919));
            this.RaisePropertyChanged(global::StringTable.Lookup(-274409885));
            this.RaisePropertyChanged(global::StringTable.Lookup(-274409828));
        }
    }

    /// <summary>
    /// Visible when highlighted, Collapsed otherwise; HighlightFalseVisibility is the exact
    /// inverse, so one of the two is always Visible.
    /// </summary>
    public global::System.Windows.Visibility HighlightTrueVisibility
    {
        get
        {
            if (!this.highlight)
            {
                return global::System.Windows.Visibility.Collapsed;
            }
            return global::System.Windows.Visibility.Visible;
        }
    }

    public global::System.Windows.Visibility HighlightFalseVisibility
    {
        get
        {
            if (!this.highlight)
            {
                return global::System.Windows.Visibility.Visible;
            }
            return global::System.Windows.Visibility.Collapsed;
        }
    }

    [global::RaisesChange]
    protected void RaisePropertyChanged(string? propertyName)
    {
        // The handler is read once and invoked only when something has subscribed.
        this.PropertyChanged?.Invoke(this, new global::System.ComponentModel.PropertyChangedEventArgs(propertyName));
    }
}
