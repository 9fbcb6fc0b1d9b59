/*
 * Bindable key/value pair. Value raises a change notification only when its text actually changes.
 * Key is assigned without any notification, so bindings to Key do not update when it changes
 * later.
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

public sealed class KeyValueItem : global::System.ComponentModel.INotifyPropertyChanged
{
    private string valueText;
    private string keyText;

    public event global::System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;

    public KeyValueItem(string key, string value)
    {
        // The constructor goes through the setters; no handler can be attached yet, so nothing is
        // raised.
        this.Key = key;
        this.Value = value;
    }

    public string Key
    {
        get
        {
            return this.keyText;
        }
        set
        {
            this.keyText = value;
        }
    }

    public string Value
    {
        get
        {
            return this.valueText;
        }
        set
        {
            // String equality compares content, so assigning equal text, or null while the field
            // is still null, returns early.
            if (value == this.valueText)
            {
                return;
            }
            this.valueText = value;
            this.RaisePropertyChanged(global::StringTable.Lookup(-274348573));
        }
    }

    [global::RaisesChange]
    protected void RaisePropertyChanged(string propertyName)
    {
        this.PropertyChanged?.Invoke(this, new global::System.ComponentModel.PropertyChangedEventArgs(propertyName));
    }
}
