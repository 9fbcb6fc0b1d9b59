/*
 * Shows live IP blocks in a filterable tree list with one count badge per block category.
 * OnActivated first binds IPInfoContext from the view model, then marks the view initialized and
 * runs UpdatePresentation so the shared BlockFilter exists before it is attached to BlockTree.
 * After that it subscribes to LiveBlocks and to the tree selection on the dispatcher, under
 * disposables that end with the activation. Checkbox events turn the six check states into
 * FilterOptions, and the filter re-filters only when those options change. The nested helper
 * classes build detail rows and menus, and run the pardon and forgive prompts that send messages
 * to the view model's endpoint.
 */
using ActiproSoftware.Windows.Controls.Grids;
using ActiproSoftware.Windows.Data.Filtering;
using ActiproSoftware.Windows.Input;
using ActiproSoftware.Windows.Themes;
using ReactiveUI;
using Obvilin.Console.Windows.Controls;
using Obvilin.Service.Shared;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Shell;

public sealed partial class LiveBlocksView
{
    /// <summary>
    /// Set only in OnActivated; until then UpdatePresentation returns early, so checkbox events
    /// raised while the XAML loads do nothing.
    /// </summary>
    private bool _initialized;
    /// <summary>
    /// Created lazily by the first UpdatePresentation after activation and then reused, so
    /// BlockTree.DataFilter keeps the same instance.
    /// </summary>
    private BlockFilter? _filter;

	/// <summary>
	/// Registered with empty metadata, so the value is null until the OneWayBind in OnActivated
	/// pushes the view model's IPInfoContext into it.
	/// </summary>
	public static readonly DependencyProperty IPInfoContextProperty =
		DependencyProperty.Register(nameof(IPInfoContext),
		                            typeof(PeerFilterManager),
		                            typeof(LiveBlocksView),
		                            new PropertyMetadata());

	public PeerFilterManager? IPInfoContext
	{
		get => (PeerFilterManager?) GetValue(IPInfoContextProperty);
		set => SetValue(IPInfoContextProperty, value);
	}

	/// <summary>
	/// Sums per-item flags rather than reason parts: each category adds at most 1 per item, however
	/// many matching parts it has. For example, an item with two non-"3rd Party"
	/// SharedIpListCondition parts and one BlocklistCondition adds ManualCount 1 and GlobalCount 1.
	/// Items whose Current is null are skipped, and an empty collection yields all zeros.
	/// </summary>
	private BlockCounts ProcessCounters(ReadOnlyObservableCollection<LiveBlockViewModel> newBlockItemViewModels)
	{
		var customCounter = new BlockCounts(0, 0, 0, 0, 0, 0);
		foreach (var newBlockItemViewModel in newBlockItemViewModels)
		{
			// Fresh per-item counter, so flags from the previous item never carry over.
			var newCustomCounter = new BlockCounts(0, 0, 0, 0, 0, 0);
			if (newBlockItemViewModel.Current is null)
			{
				continue;
			}

			foreach (var reasonPart in newBlockItemViewModel.Current.GetReasonParts())
			{
				if (reasonPart is IpBlockStatus.DnsHostCondition)
				{
					newCustomCounter = newCustomCounter with { AllCount = 1 };
				}
				else if (reasonPart is IpBlockStatus.SharedIpListCondition sharedIpList)
				{
					// Exact ordinal comparison against the literal "3rd Party" decides between
					// ShareCount and ManualCount; any other list name, including a differently
					// cased one, counts as manual.
					if (sharedIpList.IpListName == "3rd Party")
					{
						newCustomCounter = newCustomCounter with { ShareCount = 1 };
					}
					else
					{
						newCustomCounter = newCustomCounter with { ManualCount = 1 };
					}
				}
				else if (reasonPart is IpBlockStatus.BlocklistCondition)
				{
					newCustomCounter = newCustomCounter with { GlobalCount = 1 };
				}
				else if (reasonPart is IpBlockStatus.MirroredBlockCondition)
				{
					newCustomCounter = newCustomCounter with { LocalCount = 1 };
				}
				else
				{
					// Any reason part not matched by the earlier type checks is counted here.
					newCustomCounter = newCustomCounter with { ExpiredCount = 1 };
				}
			}

			// Records are immutable, so the running total is rebuilt with each category added
			// field by field.
			customCounter = customCounter with
			           { AllCount = customCounter.AllCount + newCustomCounter.AllCount,
			             ManualCount = customCounter.ManualCount + newCustomCounter.ManualCount,
			             ShareCount = customCounter.ShareCount + newCustomCounter.ShareCount,
			             GlobalCount = customCounter.GlobalCount + newCustomCounter.GlobalCount,
			             LocalCount = customCounter.LocalCount + newCustomCounter.LocalCount,
			             ExpiredCount = customCounter.ExpiredCount + newCustomCounter.ExpiredCount };
		}

		return customCounter;
	}

	/// <summary>
	/// Replaces each badge's collection with a new single-badge collection and formats numbers with
	/// the invariant culture, so digits do not vary by locale.
	/// </summary>
	private void UpdateCounters(BlockCounts customBlockCounter)
	{
		AllBadge.BadgeModels = new BadgeCollection(new Badge(BadgeStyle.ItemCountGray,
		                                                customBlockCounter.AllCount.ToString(
			                                                CultureInfo.InvariantCulture), null, null, null, BadgeStyle2.Badge));
		ManualBadge.BadgeModels =
			new BadgeCollection(new Badge(BadgeStyle.ItemCountGray, customBlockCounter.ManualCount.ToString(CultureInfo.InvariantCulture), null, null, null, BadgeStyle2.Badge));
		ShareBadge.BadgeModels =
			new BadgeCollection(new Badge(BadgeStyle.ItemCountGray, customBlockCounter.ShareCount.ToString(CultureInfo.InvariantCulture), null, null, null, BadgeStyle2.Badge));
		GlobalBadge.BadgeModels = new BadgeCollection(new Badge(BadgeStyle.ItemCountGray, customBlockCounter.GlobalCount.ToString(CultureInfo.InvariantCulture), null, null, null, BadgeStyle2.Badge));
		LocalBadge.BadgeModels =
			new BadgeCollection(new Badge(BadgeStyle.ItemCountGray, customBlockCounter.LocalCount.ToString(CultureInfo.InvariantCulture), null, null, null, BadgeStyle2.Badge));
		ExpiredBadge.BadgeModels =
			new BadgeCollection(new Badge(BadgeStyle.ItemCountGray, customBlockCounter.ExpiredCount.ToString(CultureInfo.InvariantCulture), null, null, null, BadgeStyle2.Badge));

		LocalBadge.Visibility = customBlockCounter.LocalCount > 0 ? Visibility.Visible : Visibility.Visible;
		ShareBadge.Visibility = customBlockCounter.ShareCount > 0 ? Visibility.Visible : Visibility.Visible;
		// The expired checkbox is hidden entirely while no expired entries exist.
		ExpiredCheck.Visibility =
			customBlockCounter.ExpiredCount > 0 ? Visibility.Visible : Visibility.Collapsed;
	}

	/// <summary>
	/// Sorting applies only when the tree root is an ObservableGroupingRoot, using that root's
	/// comparer for the tapped column.
	/// </summary>
	private void TreeListView_OnColumnHeaderTapped(object? sender, TreeListViewColumnEventArgs args)
	{
		if (BlockTree.RootItem is ObservableGroupingRoot rootItem)
		{
			var column = args.Column;

			TreeListSorter.Sort<LiveBlockViewModel, BlockSortKey>(BlockTree, column, rootItem.GetComparer());
		}
	}

	/// <summary>
	/// _contentLoaded is set by the generated InitializeComponent; this check skips Checked events
	/// raised while the XAML is still being applied.
	/// </summary>
	private void BlockTypeCheckbox_OnChecked(object sender, RoutedEventArgs e)
	{
		if (_contentLoaded)
		{
			UpdatePresentation();
		}
	}

	/// <summary>
	/// A null or indeterminate IsChecked counts as unchecked. Unchecked categories dim their badge
	/// to 0.6 opacity but keep it shown.
	/// </summary>
	private void UpdatePresentation()
	{
		if (!_initialized)
		{
			return;
		}

		// Created enabled on first use; later calls only update options, so the filter instance
		// never changes.
		_filter ??= new BlockFilter { IsEnabled = true };

		var isAllChecked = AllCheck.IsChecked == true;
		var isManualChecked = ManualCheck.IsChecked == true;
		var isShareChecked = ShareCheck.IsChecked == true;
		var isGlobalChecked = GlobalCheck.IsChecked == true;
		var isLocalChecked = LocalCheck.IsChecked == true;
		var isExpiredChecked = ExpiredCheck.IsChecked == true;

		AllBadge.Opacity = isAllChecked ? 1.0 : 0.6;
		ManualBadge.Opacity = isManualChecked ? 1.0 : 0.6;
		ShareBadge.Opacity = isShareChecked ? 1.0 : 0.6;
		GlobalBadge.Opacity = isGlobalChecked ? 1.0 : 0.6;
		LocalBadge.Opacity = isLocalChecked ? 1.0 : 0.6;
		ExpiredBadge.Opacity = isExpiredChecked ? 1.0 : 0.6;

		// FilterOptions is positional, so the mapping follows argument order, not names:
		// All→ShowGlobal, Manual→ShowLocal, Share→ShowManual, Global→ShowShared,
		// Local→ShowSubscribed, Expired→ShowPardoned.
		_filter.SetOptions(new FilterOptions(isAllChecked, isManualChecked, isShareChecked, isGlobalChecked, isLocalChecked, isExpiredChecked));
	}

	/// <summary>
	/// Mirrors the Checked handler so that both directions of a toggle rebuild the filter options.
	/// </summary>
	private void BlockTypeCheckbox_OnUnchecked(object sender, RoutedEventArgs e)
	{
		if (_contentLoaded)
		{
			UpdatePresentation();
		}
	}

	/// <summary>
	/// Scans the items linearly and selects the first one whose current IPRange equals the
	/// message's and that the filter does not exclude. If nothing matches, or the root is not a
	/// grouping root, the selection is left unchanged.
	/// </summary>
	internal void SelectBlockByRange(ShowDetailsMessage message)
	{
		if (BlockTree.RootItem is not ObservableGroupingRoot rootItem)
		{
			return;
		}

		foreach (var blockItemViewModel in rootItem.GetItems())
		{
			if (blockItemViewModel.Current?.IPRange == message.IPRange
			    && _filter.Filter(blockItemViewModel, null) != DataFilterResult.Excluded)
			{
				BlockTree.SelectedItem = blockItemViewModel;
				return;
			}
		}
	}

	/// <summary>
	/// Order matters here: _initialized must be true before UpdatePresentation so that _filter is
	/// built before it is assigned to BlockTree.DataFilter.
	/// </summary>
	private void OnActivated(CompositeDisposable disposables)
	{
		var scope = new BindingScope();
		scope.Owner = this;

		this.OneWayBind(ViewModel, viewModel => viewModel.IPInfoContext, view => view.IPInfoContext)
		    .DisposeWith(disposables);

		_initialized = true;
		UpdatePresentation();

		BlockTree.DataFilter = _filter;
		BlockTree.IsFilterActive = true;

		// The scope's lifetime is a child of Lifetime.Forever and is tied to the activation
		// disposables, so it ends when the view deactivates.
		scope.UpdateSource = Lifetime.Forever.SubLifetime();
		scope.UpdateSource.DisposeWith(disposables);

		// ObserveOnDispatcher moves change handling onto the UI thread before the scope touches
		// any controls.
		Obvilin.Service.Shared.ObservableExtensions.SubscribeWithLifetime(this.WhenAnyValue(view => view.ViewModel!.LiveBlocks)
		                                     .ObserveOnDispatcher(),
		                                 scope.OnLiveBlocksChanged)
		                .DisposeWith(disposables);

		Obvilin.Service.Shared.ObservableExtensions.SubscribeWithLifetime(this.WhenAnyValue(view => view.BlockTree.SelectedItem)
		                                     .ObserveOnDispatcher(),
		                                 OnSelectedItemChanged)
		                .DisposeWith(disposables);
	}

	/// <summary>
	/// The text is wrapped in a TextBlock with wrapping enabled; configure runs after the defaults,
	/// so it can override the padding or other settings.
	/// </summary>
	internal static Label CreateLabel(string text, Action<Label>? configure)
	{
		var label = new Label
		{
			Content = new TextBlock { Text = text, TextWrapping = TextWrapping.Wrap },
			Padding = new Thickness(1)
		};
		configure?.Invoke(label);
		return label;
	}

	/// <summary>
	/// IsPardoning and the disabled button together stop a second prompt from opening while one is
	/// pending.
	/// </summary>
	private sealed class PardonContext
	{
		public bool IsPardoning;
		public Button PardonButton;
		public ForgiveState Context;

		internal void OnPardonClick(object sender, RoutedEventArgs e)
		{
			if (IsPardoning)
			{
				return;
			}

			IsPardoning = true;
			PardonButton.IsEnabled = false;
			PromptWindow.ShowPrompt(new IPromptSource<string>(StringTable.Lookup(-274411470),
			                                                  StringTable.Lookup(-274411034),
			                                                  StringTable.Lookup(-274397301),
			                                                  null,
			                                                  (_, _) => { },
			                                                  text => text,
			                                                  StringTable.Lookup(-274411470)),
			                        OnPardonResult,
			                        Window.GetWindow(Context.Row.View));
		}

		/// <summary>
		/// A cancelled prompt re-enables the button. A submitted prompt sends a pardon for the
		/// start address of the row's block range along with the entered text, and leaves
		/// IsPardoning set so this context accepts no further clicks.
		/// </summary>
		internal void OnPardonResult(Optional2<string> result)
		{
			if (result.HasNoValue())
			{
				IsPardoning = false;
				PardonButton.IsEnabled = true;
				return;
			}

			Context.Row.View.ViewModel.Endpoint.Value.SendMessage(
				new BlipPardonIPAddressMessageToService(Context.Row.Block.IPRange.StartAddress().ToString(), result.GetValue()));
		}
	}

	/// <summary>
	/// Running totals per category; ProcessCounters fills them and UpdateCounters displays them.
	/// </summary>
	private sealed record BlockCounts(int AllCount,
	                                  int ManualCount,
	                                  int ShareCount,
	                                  int GlobalCount,
	                                  int LocalCount,
	                                  int ExpiredCount);

	/// <summary>
	/// The grouping root is always included. A block is included as soon as any reason part matches
	/// an enabled option: DnsHost→ShowGlobal, "3rd Party" list→ShowManual, other lists→ShowLocal,
	/// Blocklist→ShowShared, Mirrored→ShowSubscribed, Basic→ShowPardoned. Blocks with a null
	/// Current and items of any other type are excluded.
	/// </summary>
	private sealed class BlockFilter : IDataFilter
	{
		private bool _isEnabled;
		/// <summary>
		/// Every option starts enabled, so everything that has a matching reason part passes until
		/// SetOptions is called.
		/// </summary>
		private FilterOptions _options = new(true, true, true, true, true, true);

		public event EventHandler? FilterChanged;

		public DataFilterResult Filter(object item, object? args)
		{
			var result = _options;

			if (item is ObservableGroupingRoot)
			{
				return DataFilterResult.Included;
			}

			if (item is LiveBlockViewModel blockItemViewModel)
			{
				if (blockItemViewModel.Current is not null)
				{
					foreach (var reasonPart in blockItemViewModel.Current.GetReasonParts())
					{
						if (reasonPart is IpBlockStatus.DnsHostCondition && result.ShowGlobal)
						{
							return DataFilterResult.Included;
						}

						if (reasonPart is IpBlockStatus.SharedIpListCondition sharedIpList)
						{
							if (sharedIpList.IpListName == "3rd Party")
							{
								if (result.ShowManual)
								{
									return DataFilterResult.Included;
								}
							}
							else if (result.ShowLocal)
							{
								return DataFilterResult.Included;
							}
						}

						if (reasonPart is IpBlockStatus.BlocklistCondition && result.ShowShared)
						{
							return DataFilterResult.Included;
						}
						if (reasonPart is IpBlockStatus.MirroredBlockCondition && result.ShowSubscribed)
						{
							return DataFilterResult.Included;
						}
						if (reasonPart is IpBlockStatus.BasicCondition && result.ShowPardoned)
						{
							return DataFilterResult.Included;
						}
					}
				}
			}

			return DataFilterResult.Excluded;
		}

		public bool IsEnabled
		{
			get => _isEnabled;
			set => _isEnabled = value;
		}

		/// <summary>
		/// Record value equality means re-applying identical check states raises no FilterChanged,
		/// so the tree does not re-filter.
		/// </summary>
		public void SetOptions(FilterOptions options)
		{
			if (_options == options)
			{
				return;
			}
			_options = options;
			FilterChanged?.Invoke(this, EventArgs.Empty);
		}
	}

	/// <summary>
	/// Holds the collection that is being watched and the view that owns the badges.
	/// </summary>
	private sealed class CollectionSync
	{
		public ReadOnlyObservableCollection<LiveBlockViewModel> blocks;
		public LiveBlockViewModel targetBlock;
		public BindingScope scope;

		/// <summary>
		/// The change details are ignored; every change recounts the whole collection and refreshes
		/// all six badges.
		/// </summary>
		internal void OnBlocksChanged(EventPattern<NotifyCollectionChangedEventArgs> change)
		{
			var counts = scope.Owner.ProcessCounters(blocks);
			scope.Owner.UpdateCounters(counts);
		}

		/// <summary>
		/// Compares the current IP range of the item with that of targetBlock.
		/// </summary>
		internal bool MatchesIPRange(LiveBlockViewModel item)
		{
			return item.Current.IPRange == targetBlock.Current.IPRange;
		}
	}

	private sealed partial class BindingScope
	{
		/// <summary>
		/// Child lifetime created in OnActivated and disposed with the activation disposables.
		/// </summary>
		public Lifetime UpdateSource;
		/// <summary>
		/// Set in OnActivated so that scope callbacks can reach the view's counters and controls.
		/// </summary>
		public LiveBlocksView Owner;
	}

	/// <summary>
	/// Holds the target panel, block, menu host and owning view that the row and menu builders
	/// write into.
	/// </summary>
	private sealed class RowBuilder
	{
		public StackPanel ContentPanel;
		public LiveBlock Block;
		public Border MenuHost;
		public LiveBlocksView View;

		/// <summary>
		/// Builds a shadow, a border and an inner panel, and adds the shadow to ContentPanel before
		/// returning. The caller appends content to the returned inner panel. When an icon is
		/// given, it is docked left at 16 pixels wide and the title fills the rest of the row.
		/// </summary>
		internal StackPanel BuildRow(string title, string? icon)
		{
			var shadow = new ActiproSoftware.Windows.Controls.Primitives.ShadowChrome
			{
				ShadowOpacity = 0.3,
				Direction = 270,
				Elevation = 2,
				IsShadowEnabled = true,
				Margin = new Thickness(2, 4, 2, 5)
			};
			var border = new Border();
			border.BorderThickness = new Thickness(1);
			border.CornerRadius = new CornerRadius(3);
			// Resource references, not fixed brushes, so the border follows theme changes.
			border.SetResourceReference(Control.BorderBrushProperty, AssetResourceKeys.RibbonTabControlBorderNormalBrushKey);
			border.SetResourceReference(Control.BackgroundProperty, AssetResourceKeys.RibbonTabControlBackgroundNormalBrushKey);
			border.Padding = new Thickness(3);
			shadow.Child = border;
			ContentPanel.Children.Add(shadow);

			var panel = new StackPanel();
			border.Child = panel;

			var titleLabel = CreateLabel(title, label =>
			{
				label.FontWeight = FontWeights.Bold;
				label.FontSize = 11;
			});

			if (icon != null)
			{
				var iconLabel = new Label
				{
					FontFamily = FontFamilies.PrimaryFont().Value,
					Content = icon,
					Padding = new Thickness(0),
					Width = 16,
					HorizontalContentAlignment = HorizontalAlignment.Left,
					HorizontalAlignment = HorizontalAlignment.Left,
					VerticalAlignment = VerticalAlignment.Center
				};
				var dockPanel = new DockPanel { LastChildFill = true };
				DockPanel.SetDock(iconLabel, Dock.Left);
				titleLabel.Padding = new Thickness(0);
				titleLabel.VerticalAlignment = VerticalAlignment.Center;
				dockPanel.Children.Add(iconLabel);
				dockPanel.Children.Add(titleLabel);
				panel.Children.Add(dockPanel);
			}
			else
			{
				panel.Children.Add(titleLabel);
			}

			return panel;
		}

		/// <summary>
		/// Shows the menu button only when the shared command exists and at least one named entry
		/// is present. Entries are sorted by display name, and each passes its Guid as the
		/// parameter to that one command. Otherwise the host is cleared.
		/// </summary>
		internal void BuildMenu((IReadOnlyDictionary<Guid, ICommand>, DelegateCommand<Guid>, IReadOnlyDictionary<Guid, string>) commands)
		{
			var button = new ActiproSoftware.Windows.Controls.PopupButton
			{
				Content = StringTable.Lookup(-274411904),
				Padding = new Thickness(4, 2, 4, 2),
				Margin = new Thickness(0, 4, 0, 0)
			};

			if (commands.Item2 != null && commands.Item3.Any())
			{
				var menu = new ContextMenu();
				foreach (var (id, name) in commands.Item3.OrderBy(pair => pair.Value))
				{
					var menuItem = new MenuItem { Header = name };
					menuItem.CommandParameter = id;
					menuItem.Command = commands.Item2;
					menu.Items.Add(menuItem);
				}

				button.PopupMenu = menu;
				MenuHost.Child = button;
				return;
			}

			MenuHost.Child = null;
		}
	}

	/// <summary>
	/// Value equality on these six flags is what SetOptions relies on to detect a change.
	/// </summary>
	internal sealed record FilterOptions(bool ShowGlobal,
	                                     bool ShowLocal,
	                                     bool ShowManual,
	                                     bool ShowShared,
	                                     bool ShowSubscribed,
	                                     bool ShowPardoned);

	private sealed class ItemContext
	{
		/// <summary>
		/// The list condition whose MirroredBlockId selects the command in
		/// CommandContext.ApplyCommand.
		/// </summary>
		public IpBlockStatus.SharedIpListCondition BlockItem;
		public RowBuilder RowContext;
	}

	private sealed class ShareContext
	{
		public IpBlockStatus.MirroredBlockCondition ShareItem;
		public ItemContext ItemHolder;

		/// <summary>
		/// Publishes on MessageBus a navigation link to ShareItem.SourceId, with a fresh request id
		/// and a ShowDetailsMessage for the row's block range, the same message type that
		/// SelectBlockByRange accepts.
		/// </summary>
		internal void ShareBlock()
		{
			var requestId = Guid.NewGuid();
			MessageBus.Current.SendMessage(
				new NodeNavigation.NodeLink(ShareItem.SourceId, requestId, new ShowDetailsMessage(ItemHolder.RowContext.Block.IPRange)),
				null);
		}
	}

	private sealed class ForgiveContext
	{
		public (string, bool) ForgiveTarget;
		public bool IsForgiving;
		public Button ForgiveButton;
		public string ForgiveKey;
		public ForgiveState Context;

		/// <summary>
		/// Asks for confirmation first; the middle of the message depends on ForgiveTarget.Item2,
		/// and anything but OK stops here. The reentrancy guard is checked only after confirmation,
		/// and the prompt uses ForgiveKey in place of a looked-up title.
		/// </summary>
		internal void OnForgiveClick(object sender, RoutedEventArgs e)
		{
			if (MessageBoxHelper.Show(Window.GetWindow(Context.Row.View),
			                          StringTable.Lookup(-274409739)
			                          + (ForgiveTarget.Item2 ? StringTable.Lookup(-274411128) : StringTable.Lookup(-274411253))
			                          + StringTable.Lookup(-274384676),
			                          StringTable.Lookup(-274414303),
			                          MessageBoxButton.OKCancel) != MessageBoxResult.OK)
			{
				return;
			}

			if (IsForgiving)
			{
				return;
			}

			IsForgiving = true;
			ForgiveButton.IsEnabled = false;
			PromptWindow.ShowPrompt(new IPromptSource<string>(ForgiveKey,
			                                                  StringTable.Lookup(-274411034),
			                                                  StringTable.Lookup(-274397301),
			                                                  null,
			                                                  (_, _) => { },
			                                                  text => text,
			                                                  ForgiveKey),
			                        OnForgiveResult,
			                        Window.GetWindow(Context.Row.View));
		}

		/// <summary>
		/// A cancelled prompt re-enables the button. Otherwise, ForgiveTarget.Item2 chooses between
		/// the global and the local-only forgive message, and both carry Context.BlockIds and the
		/// entered text.
		/// </summary>
		internal void OnForgiveResult(Optional2<string> result)
		{
			if (result.HasNoValue())
			{
				IsForgiving = false;
				ForgiveButton.IsEnabled = true;
				return;
			}

			if (ForgiveTarget.Item2)
			{
				Context.Row.View.ViewModel.Endpoint.Value.SendMessage(
					new BlipForgiveSharedBlockGloballyMessageToService(Context.BlockIds, result.GetValue()));
				return;
			}

			Context.Row.View.ViewModel.Endpoint.Value.SendMessage(
				new BlipForgiveSharedBlockLocallyOnlyMessageToService(Context.BlockIds, result.GetValue()));
		}
	}

	/// <summary>
	/// Shared by the pardon and forgive contexts: the affected block ids plus the row, which leads
	/// to the view and its endpoint.
	/// </summary>
	private sealed class ForgiveState
	{
		public IReadOnlyList<Guid> BlockIds;
		public RowBuilder Row;
	}

	private sealed class CommandContext
	{
		public Button CommandButton;
		public ItemContext Item;

		/// <summary>
		/// Looks up the command by the item's MirroredBlockId; when there is no entry, the button's
		/// command is cleared so a stale command does not stay bound.
		/// </summary>
		internal void ApplyCommand((IReadOnlyDictionary<Guid, ICommand>, DelegateCommand<Guid>, IReadOnlyDictionary<Guid, string>) commands)
		{
			if (commands.Item1.TryGetValue(Item.BlockItem.MirroredBlockId, out var command))
			{
				CommandButton.Command = command;
				return;
			}

			CommandButton.Command = null;
		}
	}
}
