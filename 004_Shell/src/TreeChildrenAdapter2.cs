using Obvilin.Common;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

/// <summary>
/// Only items of type KeyValueRoot can have children; for any other item, GetChildren returns null.
/// </summary>
public sealed class TreeChildrenAdapter2 : ActiproSoftware.Windows.Controls.Grids.TreeListBoxItemAdapter
{
	public TreeChildrenAdapter2()
	{
	}

	public override bool CanHaveChildren(
		ActiproSoftware.Windows.Controls.Grids.TreeListBox sap_Control,
		object sap_Item )
	{
		return sap_Item is KeyValueRoot;
	}

	public override IEnumerable? GetChildren(
		ActiproSoftware.Windows.Controls.Grids.TreeListBox sap_Control,
		object sap_Item )
	{
		return ( sap_Item as KeyValueRoot )?.GetRows().GetCollection();
	}
}
