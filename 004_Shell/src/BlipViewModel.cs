/*
 * Declares three contracts: a drag source whose GetDragData returns a Guid that the ReleaseDrag
 * and SetDropEffect calls take, a snapshot source, and a child-list provider.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Windows;
using Obvilin.Service.Shared;

public interface IDropTarget
{
    (object, DragDropEffects, Guid) GetDragData(object source);
    void ReleaseDrag(Guid id);
    void SetDropEffect(DragDropEffects effects, Guid id);
}

internal interface ISnapshotSource
{
    (ConditionComponentMsgPack?, ImmutableList<ValidationMessage>) GetSnapshot();
    IListProvider? GetProvider();
}

public interface IHasChildren
{
    IReadOnlyList<IBindable> GetChildren();
}
