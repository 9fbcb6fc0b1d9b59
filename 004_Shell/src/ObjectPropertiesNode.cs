using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Linq;
using System.Reflection;
using Obvilin.Console.Windows.Controls;
using Obvilin.Service.Shared;

/// <summary>
/// Tree node that shows one child per property of TValue that GroupTreeItem can display.
/// </summary>
internal sealed class ObjectPropertiesNode<TValue> : BlipElementAsTreeListViewItem, INotifyPropertyChanged, IShapeComponentUpdater<TValue>
    where TValue : IBlipDataShape
{
    private readonly string key;
    private readonly ICurrentValue<TValue> observable;
    private IEnumerable<string> propertyNames;
    private bool initialized;
    private readonly IComparable identity;
    private readonly ObservableCollection<BlipElementAsTreeListViewItem> kids = new ObservableCollection<BlipElementAsTreeListViewItem>();
    private readonly List<Action<object>> setters = new List<Action<object>>();
    private readonly List<string> boundNames = new List<string>();

    public ObjectPropertiesNode(string key, IComparable identity, ICurrentValue<TValue> observable, bool createdFromValue)
    {
        // TValue must declare a static non-public method under this name that takes no arguments
        // and returns the property names; otherwise construction throws.
        this.propertyNames = (IEnumerable<string>)typeof(TValue).GetMethod(StringTable.Lookup(-274424149), BindingFlags.Static | BindingFlags.NonPublic)!.Invoke(null, null)!;
        this.identity = identity;
        this.key = key;
        this.observable = observable;

        // Changes arrive on the dispatcher because the kids collection is bound to the UI.
        this.observable.ObserveOnDispatcher().Subscribe(this.ObservableNext);
        this.UpdateKids();
    }

    public ObjectPropertiesNode(string key, IComparable identity, TValue value)
        : this(key, identity, new MutableCurrentValue<TValue>(value, null), true)
    {
    }

    private void UpdateKids()
    {
        var type = typeof(TValue);
        var value = this.observable.Value;
        // A null value resets all bindings, so the next non-null value builds the children again.
        if (value == null)
        {
            this.kids.Clear();
            this.boundNames.Clear();
            this.setters.Clear();
            this.initialized = false;
            return;
        }

        // After the first build, no child is created or removed; each setter pushes the current
        // property value into its existing child.
        if (this.initialized)
        {
            // Names and setters are always added in pairs, which keeps the Zip aligned.
            foreach (var (name, setter) in this.boundNames.Zip(this.setters))
            {
                var property = type.GetProperty(name);
                setter(property!.GetValue(value)!);
            }
        }
        else
        {
            foreach (var name in this.propertyNames)
            {
                var property = type.GetProperty(name);
                var item = GroupTreeItem.CreateChild(type, property!, value);
                // Properties for which CreateChild returns null get no child and are skipped on
                // every later update.
                if (item != null)
                {
                    this.boundNames.Add(name);
                    // The method is looked up by name on the child each time a value is pushed.
                    this.setters.Add(newValue => item.GetType().GetMethod(StringTable.Lookup(-274424136))!.Invoke(item, new[] { newValue }));
                    this.kids.Add(item);
                }
            }

            this.initialized = true;
        }
    }

    internal IComparable GetIdentity()
    {
        return this.identity;
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    [RaisesChange]
    protected void RaisePropertyChanged(string propertyName)
    {
        this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <inheritdoc />
    public override bool HasKids => true;

    /// <inheritdoc />
    public override ObservableCollection<BlipElementAsTreeListViewItem> Kids => this.kids;

    /// <inheritdoc />
    public override string Key => this.key;

    /// <inheritdoc />
    public override string? Value => CountExtensions.FormatCount(this.kids.Count, StringTable.Lookup(-274352720), StringTable.Lookup(-274385558), StringTable.Lookup(-274424125));

    /// <summary>
    /// This only has an effect when the node owns an ObservableValue3; otherwise the call is
    /// ignored.
    /// </summary>
    public void Update(TValue newValue)
    {
        if (this.observable is MutableCurrentValue<TValue> subject)
        {
            subject.Update(newValue);
        }
    }

    private void ObservableNext(TValue value)
    {
        // An empty property name tells bindings that every property has changed.
        this.RaisePropertyChanged(string.Empty);
        this.UpdateKids();
    }
}
