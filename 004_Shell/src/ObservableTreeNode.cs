/*
 * Shows an immutable list, read from a current-value source, as one child tree node per element.
 * The constructor subscribes to the source with updates observed on the dispatcher, then builds
 * the children at once. Each update reconciles the children in place: the child at an existing
 * index is updated, missing ones are appended and surplus ones are removed from the tail. A
 * property-change notification follows each reconciliation. The list overload wraps the list in a
 * MutableCurrentValue so that Update can push new lists.
 */
using System;
using System.Collections.Immutable;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using Obvilin.Console.Windows.Controls;
using Obvilin.Service.Shared;

internal sealed class ObservableTreeNode<T0> : BlipElementAsTreeListViewItem, INotifyPropertyChanged where T0 : IBlipDataShape
{
    private readonly string key;
    private readonly ICurrentValue<ImmutableList<T0>> source;
    private ObservableCollection<BlipElementAsTreeListViewItem> kids = new ObservableCollection<BlipElementAsTreeListViewItem>();
    public ObservableTreeNode(string a, ICurrentValue<ImmutableList<T0>> b)
    {
        this.key = a;
        this.source = b;
        System.ObservableExtensions.Subscribe(DispatcherObservable.ObserveOnDispatcher(this.source), this.OnSourceUpdated);
        this.UpdateKids();
    }
    public ObservableTreeNode(string a, ImmutableList<T0> b) : this(a, new MutableCurrentValue<ImmutableList<T0>>(b, null))
    {
    }
    private void UpdateKids()
    {
        int a;
        int b;
        ImmutableList<T0> c = this.source.Value;
        // A null list clears every child rather than keeping stale ones.
        if (c == null)
        {
            this.kids.Clear();
            return;
        }

        b = c.Count;
        int d;
        // The old count is taken before any appends, so the trim below removes only the surplus.
        // With 5 children and a new list of 3, indexes 0 to 2 are updated and index 3 is removed
        // twice, which leaves 3.
        var e = this.kids.Count;
        for (a = 0; a < b; a++)
        {
            T0 f = c[a];
            if (this.kids.Count > a)
            {
                ((ObjectPropertiesNode<T0>)(object)this.kids[a]).Update(f);
            }
            else
            {
                // The label is the looked-up prefix plus the 1-based position, so index 0 ends in
                // "1".
                ObjectPropertiesNode<T0> h = new ObjectPropertiesNode<T0>(StringTable.Lookup(-274397696) + (a + 1).ToString(), a, f);
                this.kids.Add(h);
            }
        }

        if (e > b)
        {
            for (d = b; d < e; d++)
            {
                this.kids.RemoveAt(b);
            }
        }
    }
    public event PropertyChangedEventHandler? PropertyChanged;
    [RaisesChange]
    protected void OnPropertyChanged(string a)
    {
        this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(a));
    }
    /// <summary>
    /// Reports children even when the list is empty or null.
    /// </summary>
    public override bool HasKids => true;
    public override ObservableCollection<BlipElementAsTreeListViewItem> Kids => this.kids;
    public override string Key => this.key;
    public override string Value => CountExtensions.FormatCount(this.kids.Count, StringTable.Lookup(-274397186), StringTable.Lookup(-274397205), StringTable.Lookup(-274397673));
    /// <summary>
    /// This has an effect only when the source is a MutableCurrentValue. Otherwise it is ignored,
    /// and changes must come from the source itself.
    /// </summary>
    public void Update(ImmutableList<T0> a)
    {
        if (this.source is MutableCurrentValue<ImmutableList<T0>> valueObservable)
        {
            valueObservable.Update(a);
        }
    }
    private void OnSourceUpdated(ImmutableList<T0> a)
    {
        this.UpdateKids();
        this.OnPropertyChanged(StringTable.Lookup(-274348573));
    }
}
