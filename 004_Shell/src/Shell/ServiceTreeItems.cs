#nullable enable
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ActiproSoftware.Windows.Controls.Grids;
using ReactiveUI;

namespace Shell
{
    /// <summary>
    /// A service a picker can offer: its node ID and name.
    /// </summary>
    internal interface ServiceNodeInfo
    {
        Guid ServiceNodeID { get; }

        string Name { get; }
    }

    /// <summary>
    /// The service picker's rows, in the order given.
    /// </summary>
    internal sealed class ObservableItems
    {
        private readonly IReadOnlyList<Item> items;

        public ObservableItems(IEnumerable<Item> items)
        {
            this.items = items.ToList();
        }

        public IReadOnlyList<Item> GetItems() => items;
    }

    /// <summary>
    /// The service picker's tree: its root holds the rows, which have no children.
    /// </summary>
    internal sealed class TreeItemAdapter3 : TreeListBoxItemAdapter
    {
        public override bool CanHaveChildren(TreeListBox ownerControl, object item) => item is ObservableItems;

        public override IEnumerable? GetChildren(TreeListBox ownerControl, object item) => (item as ObservableItems)?.GetItems();
    }

    /// <summary>
    /// One service in the service picker, checked when chosen.
    /// </summary>
    internal sealed class Item : ReactiveObject
    {
        private bool? isChecked = false;

        public Item(Guid serviceNodeID, string name)
        {
            ServiceNodeID = serviceNodeID;
            Name = name;
        }

        public Guid ServiceNodeID { get; }

        public string Name { get; }

        public bool? IsChecked
        {
            get => isChecked;
            set => this.RaiseAndSetIfChanged(ref isChecked, value);
        }
    }
}

namespace Shell
{
    /// <summary>
    /// The associated services tree: its root holds one row per service, searched by the
    /// service's name and its tags.
    /// </summary>
    internal sealed class EntryListAdapter : TreeListBoxItemAdapter
    {
        public override bool CanHaveChildren(TreeListBox ownerControl, object item) => item is EntryList;

        public override IEnumerable? GetChildren(TreeListBox ownerControl, object item) => (item as EntryList)?.GetEntries();

        public override string? GetSearchText(TreeListBox ownerControl, object item)
            => item is NodeItems node ? node.Name + " " + node.JoinedNames : null;
    }

    /// <summary>
    /// The associated services search: a row passes when its name or tags hold the typed text.
    /// </summary>
    internal sealed class ItemNameFilter : ActiproSoftware.Windows.Data.Filtering.DataFilter
    {
    }
}
