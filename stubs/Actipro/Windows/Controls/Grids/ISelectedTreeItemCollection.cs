// Stand-in for Actipro's tree selection types (not the maker's code), written from the callers in this repo.
using System;
using System.Collections;
using System.Collections.Generic;

namespace ActiproSoftware.Windows.Controls.Grids
{
    /// <summary>The selected items of a tree control, as a live list.</summary>
    public interface ISelectedTreeItemCollection : IList<object>
    {
    }

    /// <summary>A live view over a ListBox's own SelectedItems list.</summary>
    internal sealed class SelectedTreeItemCollection : ISelectedTreeItemCollection
    {
        private readonly Func<IList> items;

        public SelectedTreeItemCollection(Func<IList> items)
        {
            this.items = items;
        }

        public int Count => items().Count;

        public bool IsReadOnly => items().IsReadOnly;

        public object this[int index]
        {
            get => items()[index]!;
            set => items()[index] = value;
        }

        public void Add(object item) => items().Add(item);

        public void Clear() => items().Clear();

        public bool Contains(object item) => items().Contains(item);

        public void CopyTo(object[] array, int arrayIndex) => items().CopyTo(array, arrayIndex);

        public int IndexOf(object item) => items().IndexOf(item);

        public void Insert(int index, object item) => items().Insert(index, item);

        public bool Remove(object item)
        {
            var list = items();
            if (!list.Contains(item))
                return false;
            list.Remove(item);
            return true;
        }

        public void RemoveAt(int index) => items().RemoveAt(index);

        public IEnumerator<object> GetEnumerator()
        {
            // A snapshot, so callers may change the selection while enumerating.
            var list = items();
            var copy = new object[list.Count];
            list.CopyTo(copy, 0);
            return ((IEnumerable<object>)copy).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
