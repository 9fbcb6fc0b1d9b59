/*
 * WPF view that lists an account's tags sorted by name and lets the user add, rename and remove
 * them. Add and rename use prompt dialogs whose validators reject blank names and warn on
 * duplicates that ignore case and surrounding whitespace. On activation it binds the view model's
 * tag cache into a sorted list, pushes the list selection to both the view model and the
 * service-tag control, and wires Rename and Remove to be enabled only while a tag is selected.
 * Each new view model gets this view's network tracking and a fresh service-tag-node view model
 * for the edited account.
 */
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ActiproSoftware.Windows.Input;
using DynamicData;
using DynamicData.Binding;
using ReactiveUI;
using Obvilin.Console.Windows.Controls;

namespace Shell
{ public sealed partial class AccountTagsView : ReactiveViewBase2
{
	public AccountTagsView()
	{
		InitializeComponent();
		NetworkTracking.Attach(RootGrid, null, false);
		AddButton.CommandParameter = false;
		AddButton.Command = new DelegateCommand<bool>(AddTag);
		this.WhenActivated(OnActivated);
	}

	private void OnTagsItemsControlMouseDoubleClick(object sender, MouseButtonEventArgs e)
	{
		// A double-click counts only when it lands inside an already selected item holding a
		// TagViewModel, and is then routed through the Rename button.
		if (ItemsControl.ContainerFromElement(sender as ListBox, e.OriginalSource as DependencyObject) is ListBoxItem item && item.Content is TagViewModel && item.IsSelected)
		{
			ButtonExtensions.InvokeButton(RenameButton);
		}
	}

	private void AddTag(bool parameter)
	{
		if (ViewModel is { } viewModel)
		{
			// A blank normalized name is an error, while a clash with an existing tag is added
			// only as a warning rather than an error.
			PromptWindow.ShowPrompt<string>(new ProcessedRequest(StringTable.Lookup(-274421608), StringTable.Lookup(-274421622), string.Empty, null, (text, validation) =>
			{
				var normalizedTag = NormalizeTagName(text);
				if (string.IsNullOrWhiteSpace(normalizedTag))
				{
					validation.AddError(StringTable.Lookup(-274421312));
					return;
				}
				if (viewModel.TagViewModels is { } tags)
				{
					if (tags.Items.FirstOrDefault(tag => NormalizeTagName(tag.TagName) == normalizedTag) is { } existingTag)
					{
						validation.AddWarning(StringTable.Lookup(-274421253) + existingTag.TagName + StringTable.Lookup(-274421269));
					}
				}
			}, null), result =>
			{
				// A result with no value adds nothing; otherwise the raw text, not its normalized
				// form, goes to AddTagCommand, and the empty Subscribe is what runs the command.
				if (!result.HasNoValue())
				{
					viewModel.AddTagCommand.Execute(result.GetValue()).Subscribe(_ => { });
				}
			}, Window.GetWindow(this));
		}
	}

	internal static string NormalizeTagName(string name)
	{
		// For example, "  Work " becomes "work", so it matches an existing "WORK".
		return name.ToLowerInvariant().Trim();
	}

	private void OnActivated(CompositeDisposable disposables)
	{
		IEnumerable BindTagItems(IObservableCache<TagViewModel, Guid> cache)
		{
			// Any tag rename, throttled by 3 ms and moved to the dispatcher, signals the sort
			// below to re-evaluate, so renamed tags move to their new position.
			var resort = cache.Connect()
				.WhenPropertyChanged(tag => tag.TagName)
				.Throttle(TimeSpan.FromMilliseconds(3))
				.Select(_ => System.Reactive.Unit.Default)
				.ObserveOn(Dispatcher);

			// The sorted list is bound on the dispatcher, and the subscription is disposed when
			// the view deactivates.
			cache.Connect()
				.Sort(SortExpressionComparer<TagViewModel>.Ascending(tag => tag.TagName), resort)
				.ObserveOn(Dispatcher)
				.Bind(out ReadOnlyObservableCollection<TagViewModel> items)
				.Subscribe()
				.DisposeWith(disposables);

			return items;
		}

		this.OneWayBind(ViewModel, vm => vm.TagViewModels, view => view.TagsItemsControl.ItemsSource, BindTagItems);

		this.WhenAnyValue(view => view.TagsItemsControl.SelectedItem).BindTo(this, view => view.ViewModel.SelectedTagViewModel);

		this.OneWayBind(ViewModel, vm => vm.ServiceNodes, view => view.ServiceTagsItemsControl.ViewModel.ServiceNodes);

		this.WhenAnyValue(view => view.TagsItemsControl.SelectedItem).BindTo(this, view => view.ServiceTagsItemsControl.ViewModel.SelectedTagViewModel);

		// CanExecute follows the selection, so RenameTag and the remove action never run without a
		// selected tag.
		RenameButton.Command = ReactiveCommand.Create(RenameTag, this.WhenAnyValue(view => view.ViewModel.SelectedTagViewModel).Select(tag => tag != null));

		RemoveButton.Command = ReactiveCommand.Create(() =>
		{
			var selectedTag = ViewModel.SelectedTagViewModel;
			ViewModel.RemoveTagCommand.Execute(selectedTag.TagID).Subscribe(_ => { });
		}, this.WhenAnyValue(view => view.ViewModel.SelectedTagViewModel).Select(tag => tag != null));

		this.WhenAnyValue(view => view.ViewModel).Subscribe(OnViewModelChanged).DisposeWith(disposables);
	}

	private void RenameTag()
	{
		var renamingTag = ViewModel.SelectedTagViewModel;
		// The unchanged-name check is exact, so "Work" to "work" passes it, and the duplicate
		// search skips the renamed tag itself.
		PromptWindow.ShowPrompt<string>(new ProcessedRequest(StringTable.Lookup(-274421570), StringTable.Lookup(-274421622), string.Empty, renamingTag.TagName, (text, validation) =>
		{
			if (text == renamingTag.TagName)
			{
				validation.AddError(StringTable.Lookup(-274421757));
				return;
			}
			var normalizedName = NormalizeRenameInput(text);
			if (string.IsNullOrWhiteSpace(normalizedName))
			{
				validation.AddError(StringTable.Lookup(-274421312));
				return;
			}
			if (ViewModel.TagViewModels is { } tags)
			{
				if (tags.Items.Where(tag => tag.TagID != renamingTag.TagID).FirstOrDefault(tag => NormalizeRenameInput(tag.TagName) == normalizedName) is { } existingTag)
				{
					validation.AddWarning(string.Concat(StringTable.Lookup(-274421253), existingTag.TagName, StringTable.Lookup(-274421269)));
				}
			}
		}, null), result =>
		{
			if (!result.HasNoValue())
			{
				// A tracking item is opened before the rename and disposed when the command emits.
				var serviceLease = NetworkTracking.TrackItem(StringTable.Lookup(-274421711), default(TrackingKind), null);
				ViewModel.RenameTagCommand.Execute((result.GetValue(), renamingTag.TagID)).Subscribe(async _ => serviceLease.Dispose());
			}
		}, Window.GetWindow(this));
	}

	internal static string NormalizeRenameInput(string name)
	{
		return name.ToLowerInvariant().Trim();
	}

	private void OnViewModelChanged(ObvilinAccountTagsViewModel viewModel)
	{
		if (viewModel is { })
		{
			viewModel.NetworkTracking = NetworkTracking;
			// The service-tag control is given a new view model each time, built from the current
			// view model's edited account.
			ServiceTagsItemsControl.ViewModel = new ObvilinAccountTagNodesViewModel(viewModel.CurrentEditedObvilinAccount);
		}
	}
}
}
