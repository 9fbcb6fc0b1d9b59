using System;
using System.Windows;
using ReactiveUI;

namespace Shell
{
    /// <summary>
    /// Makes a criteria row's handle draggable within its rule editor.
    /// </summary>
    internal static class BindingHelper
    {
        /// <summary>
        /// While canDrag holds, pressing the handle drags the item: the start is announced to the
        /// editor's groups (DragStartedMessage; parentId is the dragged group's own view, which gets
        /// no drop zones, null for a condition), and when the drag ends on a zone the editor moves or
        /// copies the item there; then the end is announced (DragEndedMessage).
        /// </summary>
        public static void EnableDrag(DraggableControl handle, Func<bool> canDrag, Guid? parentId, Guid itemId, FilterMenuModel options)
        {
            var ownerId = options.GetId();
            var handler = new CriteriaGroupView.DragDropHandler(
                canDrag,
                item => MessageBus.Current.SendMessage(new CriteriaGroupView.DragStartedMessage(ownerId, itemId, parentId, item.GetId())),
                (effects, item) =>
                {
                    var target = item.GetTarget();
                    DragDropService.Remove(item.GetId());
                    if (target != null && effects != DragDropEffects.None)
                        options.GetSource().ApplyRule(itemId, target.GetPosition(), effects == DragDropEffects.Copy, target.GetId());

                    MessageBus.Current.SendMessage(new CriteriaGroupView.DragEndedMessage(ownerId, itemId, parentId, effects == DragDropEffects.Move, item.GetId()));
                });
            handle.Bind(handler, new CriteriaGroupView.DragItemData(itemId, ownerId));
        }
    }
}
