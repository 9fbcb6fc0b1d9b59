/*
 * Tree list column carrying a typed tag; its Tag property hides the base column's Tag and does not
 * set it.
 */
using ActiproSoftware.Windows.Controls.Grids;

internal sealed class TaggedTreeColumn<TTag> : TreeListViewColumn
{
    private readonly TTag tag;

    public TaggedTreeColumn(TTag tag)
    {
        this.tag = tag;
    }

    public new TTag Tag
    {
        get
        {
            return this.tag;
        }
    }
}
