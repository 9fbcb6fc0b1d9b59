/*
 * Base for tree-list items that never have children: HasKids is false and Kids is null, so the
 * view offers nothing to expand.
 */
using System.Collections.ObjectModel;
using Obvilin.Console.Windows.Controls;

#nullable enable
internal abstract class LeafTreeItem : BlipElementAsTreeListViewItem
{
    protected LeafTreeItem()
    {
    }

    public override bool HasKids => false;

    public override ObservableCollection<BlipElementAsTreeListViewItem>? Kids => null;
}
