/*
 * Models a filter group whose children are held in an array that is replaced rather than changed.
 * Add, replace and remove each build a new array and store it through SetChildItems. ToString
 * joins the children between two looked-up strings. FilterRootItem only holds a list of filter
 * items.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public sealed class AllGroup : TreeNodeBase
{
    private IReadOnlyList<IFilterNodeModel> childItems;
    public AllGroup(IReadOnlyList<IFilterNodeModel> a, Guid b) : base(b)
    {
        this.SetChildItems(a);
    }
    public override string ToString()
    {
        return StringTable.Lookup(-274354859) + string.Join(StringTable.Lookup(-274384453), this.GetChildItems()) + StringTable.Lookup(-274358461);
    }
    public override IReadOnlyList<IFilterNodeModel> GetChildItems()
    {
        return this.childItems;
    }
    protected override void SetChildItems(IReadOnlyList<IFilterNodeModel> a)
    {
        this.childItems = a;
    }
    public override void AddChild(IFilterNodeModel a)
    {
        // The new child goes at the end, and duplicates are allowed.
        this.SetChildItems(this.GetChildItems().Concat(new IFilterNodeModel[] { a }).ToArray());
    }
    public override void ReplaceChildAt(int a, IFilterNodeModel b)
    {
        // ToArray copies the children, so a bad index throws before anything is stored and the old
        // list stays intact.
        IFilterNodeModel[] c = this.GetChildItems().ToArray();
        c[a] = b;
        this.SetChildItems(c);
    }
    public override void RemoveChildById(Guid a)
    {
        // Every child whose GetId() matches is dropped; an unmatched id stores an equal copy.
        this.SetChildItems(this.GetChildItems().Where(c => c.GetId() != a).ToArray());
    }
}

internal sealed class FilterRootItem
{
    private readonly IReadOnlyList<FilterItem> items;
    public FilterRootItem(IReadOnlyList<FilterItem> a)
    {
        this.items = a;
    }
    public IReadOnlyList<FilterItem> GetItems()
    {
        return this.items;
    }
}
