/*
 * Lets an Actipro TreeListBox expand only IpRangeListModel items, taking their children from the
 * model's cache.
 */
using ActiproSoftware.Windows.Controls.Grids;

public sealed class NodeTreeAdapter : TreeListBoxItemAdapter
{
    public override bool CanHaveChildren(TreeListBox control, object content)
    {
        return content is IpRangeListModel;
    }

    public override System.Collections.IEnumerable GetChildren(TreeListBox control, object content)
    {
        // Content of any other type returns null instead of throwing.
        return (content as IpRangeListModel)?.GetCache().GetCollection();
    }
}
