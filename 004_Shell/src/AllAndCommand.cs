/*
 * A filter tree node whose children are combined by "all and". Every change builds a new array and
 * stores it through SetChildItems, so a list returned earlier by GetChildItems is not changed by
 * these methods. ToString joins the children between string-table texts.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public sealed class AllAndCommand : TreeNodeBase
{
    private IReadOnlyList<IFilterNodeModel> children;

    public AllAndCommand(IReadOnlyList<IFilterNodeModel> children, Guid id) : base(id)
    {
        SetChildItems(children);
    }

    public override string ToString() =>
        StringTable.Lookup(-274354859) + string.Join(StringTable.Lookup(-274384527), GetChildItems()) + StringTable.Lookup(-274358461);

    public override IReadOnlyList<IFilterNodeModel> GetChildItems() => children;

    protected override void SetChildItems(IReadOnlyList<IFilterNodeModel> items)
    {
        children = items;
    }

    public override void AddChild(IFilterNodeModel child)
    {
        // Appends at the end by copying the whole list, so each add costs one copy of all current
        // children.
        SetChildItems(GetChildItems().Concat(new[] { child }).ToArray());
    }

    public override void ReplaceChildAt(int index, IFilterNodeModel child)
    {
        var items = GetChildItems().ToArray();
        // The index must be from 0 to Count-1; otherwise the array write throws
        // IndexOutOfRangeException.
        items[index] = child;
        SetChildItems(items);
    }

    public override void RemoveChildById(Guid id)
    {
        var filter = new GroupFilter();
        filter.GroupId = id;
        // Removes every child whose id matches, so duplicates all go; if none match, the contents
        // stay the same in a new array.
        SetChildItems(GetChildItems().Where(filter.IsNotGroup).ToArray());
    }

    private sealed class GroupFilter
    {
        public Guid GroupId;

        internal bool IsNotGroup(IFilterNodeModel node) => node.GetId() != GroupId;
    }
}
