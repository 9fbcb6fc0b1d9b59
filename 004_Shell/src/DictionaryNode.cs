using System;
using System.Collections.Immutable;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Reactive.Linq;
using Obvilin.Console.Windows.Controls;
using Obvilin.Service.Shared;

/// <summary>
/// Tree node that shows one child per dictionary entry and keeps those children in step with the
/// observed dictionary.
/// </summary>
internal sealed class DictionaryNode<TValue, TKey> : BlipElementAsTreeListViewItem, INotifyPropertyChanged
    where TValue : IBlipDataShape
{
    private readonly string key;
    private readonly ICurrentValue<ImmutableDictionary<TKey, TValue>> observable;
    private readonly ObservableCollection<BlipElementAsTreeListViewItem> kids = new ObservableCollection<BlipElementAsTreeListViewItem>();

    public DictionaryNode(string key, ICurrentValue<ImmutableDictionary<TKey, TValue>> observable)
    {
        this.key = key;
        this.observable = observable;

        // Changes arrive on the dispatcher, because the kids collection is bound to the UI and
        // must only change on its thread.
        this.observable.ObserveOnDispatcher().Subscribe(this.ObservableNext);
        this.UpdateKids();
    }

    public DictionaryNode(string key, ImmutableDictionary<TKey, TValue> dictionary)
        : this(key, new MutableCurrentValue<ImmutableDictionary<TKey, TValue>>(dictionary, null))
    {
    }

    private void UpdateKids()
    {
        var dictionary = this.observable.Value;
        // A null dictionary clears every child; the next non-null value rebuilds them from
        // scratch.
        if (dictionary == null)
        {
            this.kids.Clear();
        }
        else
        {
            var countNew = dictionary.Count;

            // Update existing kids
            var countOld = this.kids.Count;
            var index = 0;
            // Children are matched by position in enumeration order; a child is reused only when
            // its key matches the entry, otherwise it is replaced by a new child for that entry.
            foreach (var (key, value) in dictionary)
            {
                if (this.kids.Count > index && this.kids[index].Key == key.ToString())
                {
                    ((ObjectPropertiesNode<TValue>)this.kids[index]).Update(value);
                }
                else
                {
                    // The key is cast to IComparable through object, so a TKey that is not
                    // IComparable throws here.
                    var child = new ObjectPropertiesNode<TValue>(key.ToString(), (IComparable)(object)key, value);
                    if (this.kids.Count > index)
                    {
                        this.kids[index] = child;
                    }
                    else
                    {
                        this.kids.Add(child);
                    }
                }

                index++;
            }

            // Remove removed kids
            if (countOld > countNew)
            {
                for (var i = countNew; i < countOld; i++)
                {
                    // Each removal shifts the rest down, so the same index is removed every time.
                    // With 5 old and 3 new, index 3 is removed twice.
                    this.kids.RemoveAt(countNew);
                }
            }
        }
    }

    #region INotifyPropertyChanged Implementation

    public event PropertyChangedEventHandler? PropertyChanged;

    [RaisesChange]
    protected void RaisePropertyChanged(string propertyName)
    {
        this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    #endregion

    #region Public Properties

    /// <inheritdoc />
    public override bool HasKids => true;

    /// <inheritdoc />
    public override ObservableCollection<BlipElementAsTreeListViewItem> Kids => this.kids;

    /// <inheritdoc />
    public override string Key => this.key;

    /// <inheritdoc />
    public override string? Value => CountExtensions.FormatCount(this.kids.Count, StringTable.Lookup(-274397186), StringTable.Lookup(-274397205), StringTable.Lookup(-274397673));

    #endregion

    /// <summary>
    /// This only has an effect when the node owns an ObservableValue3, as the dictionary
    /// constructor creates; otherwise the call is ignored.
    /// </summary>
    public void Update(ImmutableDictionary<TKey, TValue> newValue)
    {
        if (this.observable is MutableCurrentValue<ImmutableDictionary<TKey, TValue>> subject)
        {
            subject.Update(newValue);
        }
    }

    /// <summary>
    /// Children are refreshed before the change is raised, so bindings see the updated child count.
    /// </summary>
    private void ObservableNext(ImmutableDictionary<TKey, TValue> value)
    {
        this.UpdateKids();
        this.RaisePropertyChanged(StringTable.Lookup(-274348573));
    }
}
