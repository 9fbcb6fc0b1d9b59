/*
 * Hosts the editor for one node of a filter tree. AttachNode stores the node model and depth, then
 * builds a CriteriaGroupView for the three group kinds or a leaf editor for the two value kinds,
 * and adds it to RootGrid. Group editors load their own children one level deeper, so nesting
 * recurses through further hosts. Snapshot, provider and teardown requests are forwarded to the
 * created editor. AttachNode reads the read-only state and the node id, so both must be set before
 * it is called.
 */
using NodaTime;
using System;
using System.Collections.Immutable;
using System.Windows.Controls;
using Obvilin.Service.Shared;

namespace Shell;
public sealed partial class FilterNodeHost :
	ICriteriaNode,
	ICriteriaView
{
	/// <summary>
	/// Assigned only by AttachNode; until then GetModelId falls back to Guid.Empty.
	/// </summary>
	private IFilterNodeModel mItemSet = null!;
	private int mDepth;
	private ICriteriaNode? mItemView;
	private bool mIsReadOnly = false;
	private Guid mID;
	bool mIsInitialized = false;
	/// <summary>
	/// Starts with no target, so GetParentGroup returns null until SetParentGroup runs, and the
	/// weak reference does not keep the parent alive.
	/// </summary>
	private WeakReference<CriteriaGroupView> mParent = new WeakReference<CriteriaGroupView>(null!);

	public FilterNodeHost()
	{
		this.InitializeComponent();
	}

	public Guid GetModelId() => this.mItemSet?.GetId() ?? Guid.Empty;
	/// <summary>
	/// A missing parent counts as zero items. Example: depth 2 inside a parent holding one
	/// criterion gives true, while depth 1 or a parent with two criteria gives false.
	/// </summary>
	public bool HasSingleTopLevelItem() => (this.GetParentGroup()?.GetCriteriaCount() ?? 0) == 1 && this.mDepth >= 2;
	EditorMetadata ICriteriaNode.GetProvider() => this.mItemView?.GetProvider()!;

	/// <summary>
	/// Set only when a highlighted leaf editor is built, with its selector disabled.
	/// </summary>
	private bool mIsFullLineEditing = false;
	internal bool IsFilterLocked() => this.mIsFullLineEditing;
	private void SetFullLineEditing(bool value) => mIsFullLineEditing = value;

	internal IFilterNodeModel NodeModel => this.mItemSet;

	public void AttachNode(IFilterNodeModel itemSet, int depth, FilterMenuModel dataId, DetectorNameResolver sourceId, IChangeNotifier sourceTypeId)
	{
		this.mItemSet = itemSet;
		this.mDepth = depth;

		UserControl itemSetView = null!;
		switch (itemSet)
		{
			case AllAndCommand itemSetAnd:
				var itemSetAndView = new CriteriaGroupView();
				// The last argument marks the tree root, and children are loaded at depth + 1.
				itemSetAndView.Setup(dataId, sourceId, sourceTypeId, this.IsReadOnly, this.GetNodeId(), depth == 0);
				itemSetAndView.ApplyKind(CriteriaGroupView.CriteriaKind.AllAnd);
				itemSetAndView.LoadCriteria(itemSetAnd, depth + 1);
				itemSetView = itemSetAndView;
				break;

			case AllGroup itemSetOr:
				var itemSetOrView = new CriteriaGroupView();
				itemSetOrView.Setup(dataId, sourceId, sourceTypeId, this.IsReadOnly, this.GetNodeId(), depth == 0);
				itemSetOrView.ApplyKind(CriteriaGroupView.CriteriaKind.AnyOr);
				itemSetOrView.LoadCriteria(itemSetOr, depth + 1);
				itemSetView = itemSetOrView;
				break;

			case AnyGroup itemSetRaw:
				var itemSetRawView = new CriteriaGroupView();
				itemSetRawView.Setup(dataId, sourceId, sourceTypeId, this.IsReadOnly, this.GetNodeId(), depth == 0);
				itemSetRawView.ApplyKind(CriteriaGroupView.CriteriaKind.None);
				itemSetRawView.LoadCriteria(itemSetRaw, depth + 1);
				itemSetView = itemSetRawView;
				break;

			case ClearCommand itemBool:
				var itemBoolView = new ProfilePicker();
				itemBoolView.BindCatalog(dataId, sourceId, sourceTypeId, this.IsReadOnly, itemBool.GetId());
				// Highlighted items lock the profile choice and flag full-line editing, which
				// IsFilterLocked then reports.
				if (itemSet.IsHighlighted())
				{
					itemBoolView.MarkRefreshNeeded();
					itemBoolView.profileComboBox.IsEnabled = false;
					this.SetFullLineEditing(true);
				}
				itemBoolView.SelectProfile(itemBool.GetCondition());
				itemSetView = itemBoolView;
				break;

			case TypedValueEntry itemCount:
				var itemCountView = new PropertyEditorControl();
				itemCountView.Load(dataId, sourceId, sourceTypeId, this.IsReadOnly, itemCount.GetId());
				if (itemSet.IsHighlighted())
				{
					itemCountView.DisableValueSelector();
					this.SetFullLineEditing(true);
				}
				itemCountView.ApplyDescriptor(itemCount.Context());
				itemSetView = itemCountView;
				break;

			default:
				throw new ArgumentOutOfRangeException(nameof(itemSet));
		}

		// An editor that is not an ICriteriaNode leaves mItemView null. GetSnapshot then
		// reports an unknown item and GetProvider returns null.
		switch(itemSetView)
		{
			case ICriteriaNode view:
				this.mItemView = view;
				break;

			default:
				this.mItemView = null;
				break;
		}

		// Added after the switch, so an unknown model type throws before anything is shown.
		this.RootGrid.Children.Add(itemSetView);
	}

	internal CriteriaGroupView? GetGroupChild() => this.mItemView as CriteriaGroupView;

	public (ConditionComponentMsgPack?, ImmutableList<ValidationMessage>) GetSnapshot()
	{
		if (this.mItemView is { } itemView)
		{
			return itemView.GetSnapshot();
		}

		return (null, ImmutableList<ValidationMessage>.Empty.Add(new ValidationMessage("Unknown item type during checksum validation.")));
	}

	public void SetDirty(bool value) => this.mIsInitialized = value;

	public void SetParentGroup(CriteriaGroupView itemSet) => this.mParent = new WeakReference<CriteriaGroupView>(itemSet);

	public CriteriaGroupView? GetParentGroup()
	{
		if (this.mParent.TryGetTarget(out var target))
			return target;

		return null;
	}

	public bool IsReadOnly
	{
		get => mIsReadOnly;
		set => mIsReadOnly = value;
	}

	public Guid GetNodeId() => this.mID;
	public void SetNodeId(Guid value) => this.mID = value;

	public void TearDown()
	{
		// Only children implementing ICriteriaView are torn down, and others are left as they are.
		foreach (var child in RootGrid.Children)
		{
			if (child is ICriteriaView handler)
			{
				handler.TearDown();
			}
		}
	}
}
