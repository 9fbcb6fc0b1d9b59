/*
 * Shows the view model's associated service entries in a tree list and filters them by text typed
 * into a box. Each time the view activates, it subscribes to two streams on the dispatcher. A new
 * list rebuilds the tree root and updates the count label. A text change turns the filter on or
 * off. Both subscriptions are disposed when the view deactivates.
 */
using ReactiveUI;
using Obvilin.Console.Windows.Controls;
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
namespace Shell
{
	public sealed partial class AssociatedServicesView : AssociatedServicesViewBase
	{
		public AssociatedServicesView()
		{
			InitializeComponent();
			this.WhenActivated(delegate(CompositeDisposable a)
			{
				// Both subscriptions share one filter, so a rebuilt tree keeps the current search
				// value.
				ItemNameFilter filter = new ItemNameFilter();
				this.WhenAnyValue((AssociatedServicesView view) => view.ViewModel.AssociatedServiceInfos).ObserveOnDispatcher().Subscribe(delegate(System.Collections.Generic.IReadOnlyList<NodeItems> assoServiceInfos)
				{
					EntryList rootItem = new EntryList(assoServiceInfos);
					this.ServiceTreeList.ItemAdapter = new EntryListAdapter();
					this.ServiceTreeList.RootItem = rootItem;
					this.ServiceTreeList.DataFilter = filter;
					this.CountLabel.Content = assoServiceInfos.Count;
				}).DisposeWith(a);
				this.WhenAnyValue((AssociatedServicesView vm) => vm.FilterTextBox.Text).ObserveOnDispatcher().Subscribe(delegate(string assoServiceIdSearchStr)
				{
					string text = (assoServiceIdSearchStr ?? string.Empty).Trim();
					// Null or whitespace-only text turns filtering off but leaves filter.Value
					// unchanged.
					if (text.Length == 0)
					{
						this.ServiceTreeList.IsFilterActive = false;
					}
					else
					{
						filter.Value = text;
						if (!this.ServiceTreeList.IsFilterActive)
						{
							this.ServiceTreeList.IsFilterActive = true;
						}
					}
				}).DisposeWith(a);
			});
		}
	}
}
