#nullable enable
using System.Collections;

/// <summary>
/// The root item of a tree list whose rows are the items of one collection, as they change (the
/// live observations list). TreeChildrenAdapter gives its items as the root's children.
/// </summary>
public sealed class ColumnTreeRoot
{
	private readonly IEnumerable items;

	public ColumnTreeRoot(IEnumerable items)
	{
		this.items = items;
	}

	public IEnumerable GetTreeListBoxChildren() => items;
}
