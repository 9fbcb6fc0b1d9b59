using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Reactive;
using System.Reactive.Linq;
using ActiproSoftware.Windows.Controls.Grids;
using ReactiveUI;
using Obvilin.Console.Windows.Controls;
using Obvilin.Service.Shared;

namespace Shell;

public sealed partial class LiveBlocksView
{
	/// <summary>
	/// The blocks are the children of the list's root item (ObservableGroupingRoot.Children); the
	/// bindings are set up on each activation.
	/// </summary>
	public LiveBlocksView()
	{
		InitializeComponent();
		BlockTree.ItemAdapter = new TreeListBoxItemAdapter { ChildrenPath = "Children" };
		this.WhenActivated(disposables => OnActivated(disposables));
	}

	private sealed partial class BindingScope
	{
		/// <summary>
		/// A new list of blocks from the view model: it becomes the tree's rows (sorted by the
		/// tapped column), and the badges count its blocks on every change, until the next list.
		/// </summary>
		internal void OnLiveBlocksChanged(ReadOnlyObservableCollection<LiveBlockViewModel> blocks, Lifetime lifetime)
		{
			if (blocks == null)
			{
				return;
			}

			var rootItem = new ObservableGroupingRoot(blocks, lifetime);
			Owner.BlockTree.RootItem = rootItem;
			rootItem.GetComparer().ArrangeTreeList(Owner.BlockTree);

			var sync = new CollectionSync { blocks = blocks, scope = this };
			var subscription = Observable.FromEventPattern<NotifyCollectionChangedEventHandler, NotifyCollectionChangedEventArgs>(
					handler => ((INotifyCollectionChanged)blocks).CollectionChanged += handler,
					handler => ((INotifyCollectionChanged)blocks).CollectionChanged -= handler)
				.Subscribe(sync.OnBlocksChanged);
			lifetime.AtEnd(subscription.Dispose);
			Owner.UpdateCounters(Owner.ProcessCounters(blocks));
		}
	}
}

public sealed partial class LiveBlocksView
{
	/// <summary>
	/// The selected block (chosen in the list, or by SelectBlockByRange) is scrolled into view.
	/// </summary>
	private void OnSelectedItemChanged(object selected, Lifetime lifetime)
	{
		if (selected != null)
		{
			BlockTree.BringItemIntoView(selected);
		}
	}
}
