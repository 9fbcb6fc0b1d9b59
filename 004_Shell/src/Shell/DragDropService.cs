using System;
using System.Collections.Generic;

namespace Shell
{
    /// <summary>
    /// The criteria drags in progress, by id: the drag handle registers one when a drag starts, the
    /// drop overlay records on it where it was dropped, and the handle applies that when the drag
    /// has ended.
    /// </summary>
    public static class DragDropService
    {
        private static readonly Dictionary<Guid, DragItem> items = new Dictionary<Guid, DragItem>();

        public static DragItem CreateItem()
        {
            var item = new DragItem(Guid.NewGuid());
            items[item.GetId()] = item;
            return item;
        }

        public static DragItem Find(Guid id) => items.TryGetValue(id, out var item) ? item : null;

        public static void Remove(Guid id) => items.Remove(id);

        public sealed class DragItem
        {
            private readonly Guid id;
            private DropTargetInfo target;

            public DragItem(Guid id)
            {
                this.id = id;
            }

            public Guid GetId() => id;

            /// <summary>
            /// Null until the item is dropped on a zone.
            /// </summary>
            public DropTargetInfo GetTarget() => target;

            public void SetTarget(DropTargetInfo value) => target = value;
        }
    }
}
