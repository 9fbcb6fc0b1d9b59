namespace Shell;

using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using ReactiveUI;
using ActiproSoftware.Windows;
using Obvilin.Console.Windows.Controls;
using Obvilin.RelayCommunicationCommon;

public sealed partial class ObvilinAccountUserEditView : AccountUserEditViewBase, IValidatingView<ObvilinAccountUserEditViewModel.ValidationField, ObvilinAccountUserEditViewModel.ValidationError2>
{
	public ObvilinAccountUserEditView()
	{
		InitializeComponent();
		this.WhenActivated((CompositeDisposable disposables) => OnActivated(disposables));
	}

	/// <summary>
	/// Explains how the effective permission on the selected service node comes about.
	/// </summary>
	private void ShowPermissionDetails(ServiceNode serviceNode)
	{
		// The effective level is built in steps, and each step can replace the one before: the
		// license group sets a base, included tags can replace it, and a service presence replaces
		// both.
		var account = ViewModel.CurrentEditedObvilinAccount;
		var summary = new List<string>();
		var licenseGroup = account.GetLicenseGroups().Lookup(serviceNode.LicenseGroupID);
		var effectivePermission = AuthenticationTicketUserPermission.None;
		PermissionGrid.Children.Clear();
		PermissionGrid.RowDefinitions.Clear();
		var licenseGroupRows = new List<Action<int>>();
		var tagRows = new List<Action<int>>();
		var serviceRows = new List<Action<int>>();
		var effectiveRows = new List<Action<int>>();
		var licenseGroupIncluded = false;

		// Rows are kept as deferred actions so a header can still be inserted in front of its
		// group. Grid row indices are only handed out in the final pass.
		Action<int> CreateRow(string leftText, string rightText, bool hasTopSpacing, bool isIndented, bool isBold) =>
			row => AddPermissionRow(row, leftText, rightText, hasTopSpacing, isIndented, isBold);

		if (licenseGroup.HasValue)
		{
			var licenseGroupPresence = ViewModel.LicenseGroupPresenceEditorViewModels
				.FirstOrDefault(_ => _.Included && _.LicenseGroupID == licenseGroup.Value.LicenseGroupID);
			if (licenseGroupPresence is null)
			{
				licenseGroupRows.Add(CreateRow(StringTable.Lookup(-274420916) + licenseGroup.Value.Name, StringTable.Lookup(-274420889), true, false, false));
				summary.Add(StringTable.Lookup(-274420916) + licenseGroup.Value.Name + StringTable.Lookup(-274420835));
			}
			else
			{
				licenseGroupRows.Add(CreateRow(StringTable.Lookup(-274420916) + licenseGroup.Value.Name, PermissionToText(licenseGroupPresence.Permission), true, false, false));
				summary.Add(StringTable.Lookup(-274420916) + licenseGroup.Value.Name + StringTable.Lookup(-274420806) + PermissionToText(licenseGroupPresence.Permission));
				effectivePermission = licenseGroupPresence.Permission;
				licenseGroupIncluded = true;
			}
		}
		else
		{
			licenseGroupRows.Add(CreateRow(StringTable.Lookup(-274420793), StringTable.Lookup(-274420741), true, false, false));
			summary.Add(StringTable.Lookup(-274421247) + serviceNode.LicenseGroupID.ToString() + StringTable.Lookup(-274421216));
		}

		var tags = account.GetTagsForServiceNode(serviceNode);
		// Tags only count when the service's license group is included for this account. Otherwise
		// they are listed as having no effect and never change the result.
		if (licenseGroupIncluded)
		{
			if (tags.Count > 0)
			{
				var tieBreakerIsMost = ViewModel.TieBreakerIsMost;
				AuthenticationTicketUserPermission? tagPermission = null;
				var hasConflict = false;
				var includedTagCount = 0;
				foreach (var tag in tags)
				{
					var tagPresence = ViewModel.TagPresenceEditorViewModels
						.FirstOrDefault(_ => _.Included && _.TagID == tag.GetKey());
					if (tagPresence is null)
					{
						tagRows.Add(CreateRow(StringTable.Lookup(-274421380) + tag.TagName, StringTable.Lookup(-274421161), false, true, false));
						summary.Add(StringTable.Lookup(-274421154) + tag.TagName + StringTable.Lookup(-274421135));
					}
					else
					{
						includedTagCount++;
						// tagPermission holds the tie-broken level so far. hasConflict records
						// whether any included tag's level differs from it, which changes the
						// wording of the header row.
						if (tagPermission.HasValue)
						{
							if (tagPermission.Value != tagPresence.Permission)
							{
								hasConflict = true;
							}
							// Levels are compared by the enum's underlying value. With two
							// included tags whose levels differ, "most" keeps the greater of the
							// two and "least" keeps the smaller.
							if (tieBreakerIsMost)
							{
								if (tagPermission.Value < tagPresence.Permission)
								{
									tagPermission = tagPresence.Permission;
								}
							}
							else if (tagPermission.Value > tagPresence.Permission)
							{
								tagPermission = tagPresence.Permission;
							}
						}
						else
						{
							tagPermission = tagPresence.Permission;
						}
						tagRows.Add(CreateRow(StringTable.Lookup(-274421380) + tag.TagName, PermissionToText(tagPresence.Permission), false, true, false));
						summary.Add(StringTable.Lookup(-274421154) + tag.TagName + StringTable.Lookup(-274421139) + PermissionToText(tagPresence.Permission));
					}
				}

				if (includedTagCount > 1)
				{
					var tieBreakerText = tieBreakerIsMost ? StringTable.Lookup(-274421036) : StringTable.Lookup(-274421087);
					if (hasConflict)
					{
						// tagPermission.Value cannot be null here, because more than one included
						// tag means it was assigned at least once.
						tagRows.Insert(0, CreateRow(StringTable.Lookup(-274421106), PermissionToText(tagPermission.Value) + StringTable.Lookup(-274371947) + tieBreakerText + StringTable.Lookup(-274358461), true, false, false));
						summary.Add(StringTable.Lookup(-274421048) + tieBreakerText + StringTable.Lookup(-274422511) + tagPermission.Value.ToString());
					}
					else
					{
						tagRows.Insert(0, CreateRow(StringTable.Lookup(-274421106), PermissionToText(tagPermission.Value), true, false, false));
						summary.Add(StringTable.Lookup(-274422523) + PermissionToText(tagPermission.Value));
					}
					// The tag result replaces the license group base only when at least one tag is
					// included. If no tag is included, the base stays as it was.
					effectivePermission = tagPermission.Value;
				}
				else if (includedTagCount == 1)
				{
					tagRows.Insert(0, CreateRow(StringTable.Lookup(-274421106), PermissionToText(tagPermission.Value), true, false, false));
					summary.Add(StringTable.Lookup(-274422446) + PermissionToText(tagPermission.Value));
					effectivePermission = tagPermission.Value;
				}
				else
				{
					if (tags.Count > 0)
					{
						tagRows.Insert(0, CreateRow(StringTable.Lookup(-274421106), StringTable.Lookup(-274421161), true, false, false));
					}
					summary.Add(StringTable.Lookup(-274422452));
				}
			}
		}
		else if (tags.Count > 0)
		{
			tagRows.Add(CreateRow(StringTable.Lookup(-274421106), StringTable.Lookup(-274422418), true, false, false));
			summary.Add(StringTable.Lookup(-274422367));
			foreach (var tag in tags)
			{
				var tagPresence = ViewModel.TagPresenceEditorViewModels
					.FirstOrDefault(_ => _.Included && _.TagID == tag.GetKey());
				if (tagPresence is not null)
				{
					tagRows.Add(CreateRow(StringTable.Lookup(-274421380) + tag.TagName, PermissionToText(tagPresence.Permission) + StringTable.Lookup(-274422755), false, true, false));
					summary.Add(StringTable.Lookup(-274422731) + tag.TagName + StringTable.Lookup(-274422701));
				}
			}
		}

		// Unlike license groups and tags, a service presence is not filtered on Included. Any
		// presence for this node decides the result, even at None and even when its license group
		// is not included.
		var servicePresence = ViewModel.ServicePresenceEditorViewModels
			.FirstOrDefault(_ => _.ServiceNodeID == serviceNode.ServiceNodeID);
		if (servicePresence is null)
		{
			serviceRows.Add(CreateRow(StringTable.Lookup(-274422710), StringTable.Lookup(-274421161), true, false, false));
			summary.Add(StringTable.Lookup(-274422687));
		}
		else
		{
			serviceRows.Add(CreateRow(StringTable.Lookup(-274422710), PermissionToText(servicePresence.Permission), true, false, false));
			if (licenseGroupIncluded)
			{
				if (servicePresence.Permission == AuthenticationTicketUserPermission.None)
				{
					summary.Add(StringTable.Lookup(-274422650) + PermissionToText(servicePresence.Permission) + StringTable.Lookup(-274422613));
				}
				else
				{
					summary.Add(StringTable.Lookup(-274422650) + PermissionToText(servicePresence.Permission));
				}
			}
			else
			{
				if (servicePresence.Permission == AuthenticationTicketUserPermission.None)
				{
					summary.Add(StringTable.Lookup(-274422650) + PermissionToText(servicePresence.Permission) + StringTable.Lookup(-274422550));
				}
				else
				{
					summary.Add(StringTable.Lookup(-274422650) + PermissionToText(servicePresence.Permission) + StringTable.Lookup(-274421961));
				}
			}
			// The service presence is applied last, so it always overrides the tag and license
			// group levels.
			effectivePermission = servicePresence.Permission;
		}

		effectiveRows.Add(CreateRow(StringTable.Lookup(-274421952), PermissionToText(effectivePermission), false, false, true));
		summary.Add(StringTable.Lookup(-274421891) + PermissionToText(effectivePermission));

		var rowIndex = 0;
		// The display order is the reverse of the evaluation order: effective result first, then
		// service, tags and license group. Each row gets the next index, and one RowDefinition is
		// added per row so every index has a grid row.
		foreach (var rows in new[] { effectiveRows, serviceRows, tagRows, licenseGroupRows })
		{
			foreach (var addRow in rows)
			{
				addRow(rowIndex++);
				PermissionGrid.RowDefinitions.Add(new RowDefinition());
			}
		}
		SummaryListBox.ItemsSource = summary;
	}

	/// <summary>
	/// Adds one two-column row. Rows that begin a group get 6 units of top margin, and per-tag rows
	/// are indented by 8 in the left column.
	/// </summary>
	private void AddPermissionRow(int row, string leftText, string rightText, bool hasTopSpacing, bool isIndented, bool isBold)
	{
		var leftLabel = new Label
		{
			Padding = new Thickness(0, 4, 0, 4),
			Margin = new Thickness(isIndented ? 8 : 0, hasTopSpacing ? 6 : 0, 8, 0),
			Content = leftText,
			FontWeight = isBold ? FontWeights.Bold : FontWeights.Normal
		};
		Grid.SetRow(leftLabel, row);
		Grid.SetColumn(leftLabel, 0);
		PermissionGrid.Children.Add(leftLabel);

		var rightLabel = new Label
		{
			Padding = new Thickness(0, 4, 0, 4),
			Margin = new Thickness(0, hasTopSpacing ? 6 : 0, 8, 0),
			Content = rightText,
			FontWeight = isBold ? FontWeights.Bold : FontWeights.Normal
		};
		Grid.SetRow(rightLabel, row);
		Grid.SetColumn(rightLabel, 1);
		PermissionGrid.Children.Add(rightLabel);
	}

	private void OnServicePopupClosed(object sender, RoutedEventArgs e)
	{
	}

	private void OnServicePopupOpening(object? sender, CancelRoutedEventArgs e)
	{
		// Only services that have no presence yet are offered, so adding from the popup never
		// collides with an existing editor.
		var availableServiceNodeIDs = ViewModel.ServiceNodes.Keys
			.Except(ViewModel.ServicePresenceEditorViewModels.Select(_ => _.ServiceNodeID));
		// ToServiceNodeItem yields null for unknown IDs and for nodes that are not services. Those
		// entries are dropped here.
		ServiceNodeSelector.LoadServiceNodes(
			availableServiceNodeIDs.Select(ToServiceNodeItem).Where(_ => _ != null).OfType<ServiceNodeItem>().ToArray(),
			AddServicePresences,
			CloseServicePopup);
	}

	private void RemoveServicePresence(Guid serviceNodeID)
	{
		ServicePresencePanel.Children.Clear();
		var servicePresenceEditorViewModels = new List<ObvilinAccountServicePresenceEditorViewModel>();
		var viewModel = ViewModel;
		// The presences are copied into a new dictionary and the copy is assigned back, so the
		// view model's existing map is never edited in place.
		var servicePresenceLookup = viewModel.ServicePresences.ToDictionary(m => m.Key, n => n.Value);
		if (servicePresenceLookup.ContainsKey(serviceNodeID))
		{
			servicePresenceLookup.Remove(serviceNodeID);
		}

		viewModel.ServicePresences = servicePresenceLookup;
		// Editors are rebuilt only for accessible service nodes, sorted by name. A presence whose
		// node is not in that set stays in the map but gets no editor.
		var sortedServiceNodes = viewModel.CurrentEditedObvilinAccount.GetAccessibleServiceNodes().Items.Where(_ => _.GetNodeType() == HostKind.Service).OrderBy(_ => _.Name);
		foreach (var serviceNode in sortedServiceNodes)
		{
			AuthTicket? servicePresence = viewModel.ServicePresences.GetValueOrDefault(serviceNode.ServiceNodeID);
			if (servicePresence is not null)
			{
				var servicePresenceEditorViewModel = new ObvilinAccountServicePresenceEditorViewModel(
					serviceNode.ServiceNodeID,
					serviceNode.Name,
					servicePresence,
					RemoveServicePresence);
				var servicePresenceEditorView = new AccountServicePresenceEditorView() { ViewModel = servicePresenceEditorViewModel };
				ServicePresencePanel.Children.Add(servicePresenceEditorView);
				servicePresenceEditorViewModels.Add(servicePresenceEditorViewModel);
			}
		}

		ViewModel.ServicePresenceEditorViewModels = servicePresenceEditorViewModels;
	}

	private void CauseValidation(RoutedEventArgs e)
	{
		ViewModel.CauseValidation();
	}

	/// <summary>
	/// The header shows hash values from the two equality tokens and the report's status mirror.
	/// Any of them may be null, and a null one shows as empty text.
	/// </summary>
	private void ShowValidationState((EqualityToken, EqualityToken, ValidationReport<ObvilinAccountUserEditViewModel.ValidationField, ObvilinAccountUserEditViewModel.ValidationError2>) state)
	{
		HeaderLabel.Content = $"{StringTable.Lookup(-274421776)}{state.Item1?.GetHashValue()}{StringTable.Lookup(-274421762)}{state.Item3?.statusMirror?.GetHashValue()}{StringTable.Lookup(-274421782)}{state.Item2?.GetHashValue()}";
	}

	private void ShowServiceNodes(IReadOnlyCollection<ServiceNodeEntry> serviceNodeEntries)
	{
		PermissionComboBox.ItemsSource = serviceNodeEntries.OrderBy(_ => _.GetNode().Name);
	}

	private void ShowSelectedServiceNode((object, EqualityToken) selection)
	{
		// Only a ServiceNodeEntry selection shows the breakdown grid. Any other selection hides
		// it.
		if (selection.Item1 is ServiceNodeEntry selectedEntry)
		{
			ShowPermissionDetails(selectedEntry.GetNode());
			PermissionGrid.Visibility = Visibility.Visible;
			SummaryListBox.Visibility = Visibility.Collapsed;
			return;
		}

		PermissionGrid.Visibility = Visibility.Collapsed;
		SummaryListBox.Visibility = Visibility.Collapsed;
	}

	/// <summary>
	/// Rebuilds every presence editor from the view model's stored presences. Nothing happens when
	/// the view model is null.
	/// </summary>
	private void RebuildPresenceEditors(ObvilinAccountUserEditViewModel viewModel)
	{
		if (viewModel == null)
		{
			return;
		}

		LicenseGroupPanel.Children.Clear();
		var licenseGroupPresenceEditorViewModels = new List<ObvilinAccountLicenseGroupPresenceEditorViewModel>();
		// Only full license groups and groups of users and services can be assigned to a user
		// account; a license container cannot.
		var sortedLicenseGroups = viewModel.CurrentEditedObvilinAccount.GetLicenseGroups().Items
			.Where(_ => _.LicenseGroupMode == LicenseGroupStatus.Full || _.LicenseGroupMode == LicenseGroupStatus.UsersAndServices)
			.OrderBy(_ => _.Name);
		foreach (var licenseGroup in sortedLicenseGroups)
		{
			var licenseGroupPresenceEditorViewModel = new ObvilinAccountLicenseGroupPresenceEditorViewModel(
				licenseGroup.LicenseGroupID,
				licenseGroup.Name,
				viewModel.LicenseGroupPresences.GetValueOrDefault(licenseGroup.LicenseGroupID),
				viewModel.CurrentEditedObvilinAccount.ResolveLicenseGroup(licenseGroup.LicenseGroupID));
			LicenseGroupPanel.Children.Add(new LicenseGroupPresenceEditorView() { ViewModel = licenseGroupPresenceEditorViewModel });
			licenseGroupPresenceEditorViewModels.Add(licenseGroupPresenceEditorViewModel);
		}

		TagPanel.Children.Clear();
		var tagPresenceEditorViewModels = new List<ObvilinAccountTagPresenceEditorViewModel>();
		foreach (var tag in viewModel.CurrentEditedObvilinAccount.GetTagSetOrEmpty().Items.OrderBy(_ => _.TagName))
		{
			var tagPresenceEditorViewModel = new ObvilinAccountTagPresenceEditorViewModel(
				tag.GetKey(),
				tag.TagName,
				viewModel.TagPresences.GetValueOrDefault(tag.GetKey()),
				viewModel.CurrentEditedObvilinAccount.ResolveTag(tag.GetKey()));
			TagPanel.Children.Add(new AccountTagPresenceEditorView() { ViewModel = tagPresenceEditorViewModel });
			tagPresenceEditorViewModels.Add(tagPresenceEditorViewModel);
		}

		ServicePresencePanel.Children.Clear();
		var servicePresenceEditorViewModels = new List<ObvilinAccountServicePresenceEditorViewModel>();
		var sortedServiceNodes = viewModel.CurrentEditedObvilinAccount.GetAccessibleServiceNodes().Items.Where(_ => _.GetNodeType() == HostKind.Service).OrderBy(_ => _.Name);
		foreach (var serviceNode in sortedServiceNodes)
		{
			AuthTicket? servicePresence = viewModel.ServicePresences.GetValueOrDefault(serviceNode.ServiceNodeID);
			if (servicePresence is not null)
			{
				var servicePresenceEditorViewModel = new ObvilinAccountServicePresenceEditorViewModel(
					serviceNode.ServiceNodeID,
					serviceNode.Name,
					servicePresence,
					RemoveServicePresence);
				var servicePresenceEditorView = new AccountServicePresenceEditorView() { ViewModel = servicePresenceEditorViewModel };
				ServicePresencePanel.Children.Add(servicePresenceEditorView);
				servicePresenceEditorViewModels.Add(servicePresenceEditorViewModel);
			}
		}
		ViewModel.ServicePresenceEditorViewModels = servicePresenceEditorViewModels;
		ViewModel.LicenseGroupPresenceEditorViewModels = licenseGroupPresenceEditorViewModels;
		ViewModel.TagPresenceEditorViewModels = tagPresenceEditorViewModels;
		// This must run after all three editor lists are assigned, so that the recorded initial
		// state already includes them.
		ViewModel.MarkAsInitialState();
	}

	internal static string PermissionToText(AuthenticationTicketUserPermission permission)
	{
		return permission switch
		{
			AuthenticationTicketUserPermission.None => StringTable.Lookup(-274422251),
			AuthenticationTicketUserPermission.ReadOnly => StringTable.Lookup(-274422267),
			AuthenticationTicketUserPermission.Admin => StringTable.Lookup(-274422219),
			_ => StringTable.Lookup(-274358661) + permission.ToString(),
		};
	}

	private ServiceNodeItem? ToServiceNodeItem(Guid serviceNodeID)
	{
		var serviceNode = ViewModel.ServiceNodes.Lookup(serviceNodeID);
		// A node that is missing, or that is not a service, gives null rather than an item.
		if (serviceNode.HasValue && serviceNode.Value.GetNodeType() == HostKind.Service)
		{
			return new ServiceNodeItem(serviceNode.Value.ServiceNodeID, serviceNode.Value.Name);
		}
		return null;
	}

	private void AddServicePresences(ImmutableHashSet<Guid> serviceNodeIDs)
	{
		ServicePresencePanel.Children.Clear();
		var servicePresenceEditorViewModels = new List<ObvilinAccountServicePresenceEditorViewModel>();
		var viewModel = ViewModel;
		var servicePresenceLookup = viewModel.ServicePresences.ToDictionary(m => m.Key, n => n.Value);

		foreach (var serviceNodeGuid in serviceNodeIDs)
		{
			// New presences start at ReadOnly. An ID that is already present would be reset to
			// ReadOnly, but the popup offers only services with no presence.
			servicePresenceLookup[serviceNodeGuid] = new AuthTicket(serviceNodeGuid, AuthenticationTicketUserPermission.ReadOnly);
		}

		viewModel.ServicePresences = servicePresenceLookup;
		var sortedServiceNodes = viewModel.CurrentEditedObvilinAccount.GetAccessibleServiceNodes().Items.Where(_ => _.GetNodeType() == HostKind.Service).OrderBy(_ => _.Name);
		foreach (var serviceNode in sortedServiceNodes)
		{
			AuthTicket? servicePresence = viewModel.ServicePresences.GetValueOrDefault(serviceNode.ServiceNodeID);
			if (servicePresence is not null)
			{
				var servicePresenceEditorViewModel = new ObvilinAccountServicePresenceEditorViewModel(
					serviceNode.ServiceNodeID,
					serviceNode.Name,
					servicePresence,
					RemoveServicePresence);
				var servicePresenceEditorView = new AccountServicePresenceEditorView() { ViewModel = servicePresenceEditorViewModel };
				ServicePresencePanel.Children.Add(servicePresenceEditorView);
				servicePresenceEditorViewModels.Add(servicePresenceEditorViewModel);
			}
		}

		ViewModel.ServicePresenceEditorViewModels = servicePresenceEditorViewModels;
		// The popup is closed only after the editors are rebuilt, so it closes on every add.
		ServicePopupButton.IsPopupOpen = false;
	}

	private void CloseServicePopup()
	{
		ServicePopupButton.IsPopupOpen = false;
	}

	private sealed class ServiceNodeItem : ServiceNodeInfo
	{
		public ServiceNodeItem(Guid serviceNodeID, string name)
		{
			ServiceNodeID = serviceNodeID;
			Name = name;
		}

		public Guid ServiceNodeID { get; }

		public string Name { get; }
	}

	private sealed class ServiceNodeEntry
	{
		private readonly ServiceNode node;

		public ServiceNodeEntry(ServiceNode node)
		{
			this.node = node;
		}

		public ServiceNode GetNode()
		{
			return node;
		}

		public override string ToString()
		{
			// Without a display template, the ComboBox shows this text for each entry.
			return GetNode().Name;
		}
	}
}
