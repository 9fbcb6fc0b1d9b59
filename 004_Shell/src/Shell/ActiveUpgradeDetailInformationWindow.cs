/*
 * Shows upgrade entries in a tree and can simulate an upgrade run. AddUpgradeEntry appends a node
 * wrapping a new status view model. It then steps that view model through fake download progress
 * and a fixed list of update phases on the dispatcher. The tree reads its items through
 * UpgradeTreeAdapter, where the single RootNodeList is the only item with children, so entries
 * form one flat level. SetUpgradeFailure and SelectUpgrade search the same observable collection,
 * and CreateStatusFromResponse builds a ConnectionConfig from MessagePack-encoded attached values.
 */
using ActiproSoftware.Windows.Controls.Grids;
using MessagePack;
using System;
using System.Collections.Generic;
using System.Linq;
using Obvilin.Console.Windows.Controls;
using Obvilin.Service.Shared;
using Obvilin.UpdateCommon;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Threading.Tasks;
using System.Globalization;
using System.Collections;
using Obvilin.Console.Common.Connections;

namespace Shell;

public sealed partial class ActiveUpgradeDetailInformationWindow : UpgradeStatusPanelBase, ICriteriaView
{
	private readonly DataModelPanel? dataModelPanel;
	private readonly UIElement realStatusElement;
	private Lifetime? upgradeLifetime;

	/// <summary>
	/// Backing list for the tree; AddUpgradeEntry, SetUpgradeFailure and SelectUpgrade all read or
	/// change its collection.
	/// </summary>
	private readonly RootNodeList dummyCurrentUpgradesView;
	/// <summary>
	/// Suffix for test entry titles; it starts at 1 and rises after each use.
	/// </summary>
	private int serviceId = 1;

	public ActiveUpgradeDetailInformationWindow()
	{
		InitializeComponent();

		#region Build the early-game status window
		// Two text blocks sit side by side inside a vertical stack, and that stack is what
		// SummaryPanel returns.
		var stackPanel = new StackPanel() { Orientation = Orientation.Vertical, VerticalAlignment = VerticalAlignment.Center };
		var titleStackPanel = new StackPanel() { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };
		{
			var firstTitleBlock = new TextBlock()
			{
				FontFamily = FontFamilies.PrimaryFont().Value,
				FontSize = 15,
				Margin = new Thickness(0, 0, 0, 0),
				VerticalAlignment = VerticalAlignment.Center,
				Text = StringTable.Lookup(-274388035),
			};
			
			var secondTitleBlock = new TextBlock()
			{
				TextTrimming = TextTrimming.CharacterEllipsis,
				TextWrapping = TextWrapping.NoWrap,
				Margin = new Thickness(5, 0, 0, 0),
				Text = StringTable.Lookup(-274388060),
			};
			
			titleStackPanel.Children.Add(firstTitleBlock);
			titleStackPanel.Children.Add(secondTitleBlock);
		}

		stackPanel.Children.Add(titleStackPanel);
		realStatusElement = stackPanel;
		#endregion
		
		// The adapter decides which items expand; with it, the root list shows its nodes as the
		// tree's children.
		this.upgradeTree.ItemAdapter = new UpgradeTreeAdapter();
		this.dummyCurrentUpgradesView = new RootNodeList(new ObservableCollection<UpgradeNodeItem>());
		this.upgradeTree.RootItem = dummyCurrentUpgradesView;

		this.ViewModel = new CurrentUpgradeStatusViewModel();
	}

	public UIElement SummaryPanel => realStatusElement;

	internal void AddUpgradeEntry(string title, string releaseId, string releaseVersion)
	{
		var upgradeId = Guid.NewGuid();
		var viewModel = new CurrentUpgradeStatusServiceViewModel(() => { })
		{
			// The second Guid is fresh and separate from upgradeId, which is the one
			// SetUpgradeFailure matches against.
			BaseStatus = new UpgradeBaseStatus(title, Guid.NewGuid(), upgradeId, releaseId, releaseVersion, DateTime.UtcNow, string.Empty)
		};
		// Adding to the observable collection is what makes the entry appear in the tree.
		dummyCurrentUpgradesView.GetNodes().Add(new UpgradeNodeItem(viewModel));
		
		// The async lambda starts on the dispatcher, so its awaits resume there and every view
		// model update happens on the UI thread; AddUpgradeEntry itself returns at once.
		Dispatcher.BeginInvoke(async () =>
		{
			await Task.Delay(1000);

			var statusText = StringTable.Lookup(-274388090);
			// 30 MiB, i.e. 31,457,280 bytes.
			var downloadSize = 1024 * 1024 * 30;
			var progress = 0;

			var random = new Random();
			while (progress < downloadSize)
			{
				// Random.Next(1600) yields 0 to 1599, so each step is 1,843,200 to 3,480,576
				// bytes, which gives 10 to 18 updates 1.5 s apart.
				var nextStep = 1024 * (1800 + random.Next(1600));

				var target = progress + nextStep;
				// Clamping makes the last report equal downloadSize exactly, so the fraction ends
				// at 1.0.
				if (target > downloadSize)
				{
					target = downloadSize;
				}

				progress = target;
				// A fraction, not a percent: 15,728,640 of 31,457,280 gives 0.5.
				var percentage = (double) progress / downloadSize;
				viewModel.MostRecentDownloadProgress = new BlipUpgradeDownloadProgressResponseMessageFromService(statusText, target, downloadSize, percentage);
				
				await Task.Delay(1500);
			}

			var statusResponseText = releaseVersion + StringTable.Lookup(-274373834);
			(UpdatePhase, TimeSpan)[] simulatedPhases =
			{
				(UpdatePhase.JustLaunched, TimeSpan.FromMilliseconds(500)),
				(UpdatePhase.Preparation, TimeSpan.FromMilliseconds(1500)),
				(UpdatePhase.MeasureHealthBefore, TimeSpan.FromMilliseconds(1500)),
				(UpdatePhase.StoppingBeforeUpgrade, TimeSpan.FromMilliseconds(1500)),
				(UpdatePhase.PrepareUninstallation, TimeSpan.FromMilliseconds(1500)),
				(UpdatePhase.UninstallCurrentVersion, TimeSpan.FromMilliseconds(1500)),
				(UpdatePhase.InstallNewVersion, TimeSpan.FromMilliseconds(1500)),
				(UpdatePhase.StartingAfterUpgrade, TimeSpan.FromMilliseconds(1500)),
				(UpdatePhase.MeasureHealthAfter, TimeSpan.FromMilliseconds(1500)),
				(UpdatePhase.Finished, TimeSpan.FromMilliseconds(1500)),
			};
			
			// Each phase is published by its enum name and held for its delay, so Finished is the
			// state left in place.
			foreach (var (currentPhase, delayPhase) in simulatedPhases)
			{
				viewModel.ReconstructedUpgradeStatus = new ConnectionConfig(
					StringTable.Lookup(-274388084),
					currentPhase.ToString(),
					new List<PerCommandUpdateStep>(),
					releaseId,
					statusResponseText,
					null,
					null,
					null,
					new Dictionary<string, string>());

				await Task.Delay(delayPhase);
			}
		});
	}

	public DataModelPanel? UpgradeContext => dataModelPanel;

	private void RootCheckbox_OnChecked(object sender, RoutedEventArgs e)
	{
	}

	public void TearDown()
	{
	}
	
	/// <summary>
	/// Picks the unit from the floor of log base 1024. For example, 1,572,864 bytes gives log ≈
	/// 2.06, so place is 2 and the value is 1.5, followed by the separator and suf[2]; the sign is
	/// restored for negative input.
	/// </summary>
	private static string FileSizeToString(long byteCount)
	{
		string[] suf = {
				StringTable.Lookup(-274396637),
				StringTable.Lookup(-274396625),
				StringTable.Lookup(-274396586),
				StringTable.Lookup(-274396579),
				StringTable.Lookup(-274396604),
				StringTable.Lookup(-274396557),
				StringTable.Lookup(-274396550)
			};
		// Zero needs its own branch because Math.Log(0) is negative infinity.
		if (byteCount == 0)
			return StringTable.Lookup(-274396575) + suf[0];
		long bytes = Math.Abs(byteCount);
		int place = Convert.ToInt32(Math.Floor(Math.Log(bytes, 1024)));
		double num = Math.Round(bytes / Math.Pow(1024, place), 1);
		return (Math.Sign(byteCount) * num).ToString(CultureInfo.InvariantCulture) + StringTable.Lookup(-274345712) + suf[place];
	}

	public void SetUpgradeFailure(AvailableObvilinService connection, string releaseId, Guid upgradeId, UpdateTargetStatus reason)
	{
		// The first entry with a matching UpgradeID gets the reason; with no match nothing
		// happens.
		var existing = dummyCurrentUpgradesView.GetNodes().FirstOrDefault(i => i.ViewModel.UpgradeID == upgradeId);
		if (existing != null)
		{
			existing.ViewModel.UpgradeFailureReason = reason;
		}
	}
	
	/// <summary>
	/// Returns null for a null response or when anything in the try block throws; a key that is
	/// absent or fails to decode leaves that argument at its default.
	/// </summary>
	private ConnectionConfig? CreateStatusFromResponse(string errorLabelToShow, ArtificalLatestUpgradeResponse? artificialResponse)
	{
		if (artificialResponse == null)
		{
			return null;
		}

		try
		{
			// The bool results are ignored, so a failed lookup simply passes default on.
			TryGetMessagePackValue(StringTable.Lookup(-274388003), out string currentUpdaterStep);
			TryGetMessagePackValue(StringTable.Lookup(-274388023), out List<PerCommandUpdateStep> pipeEventLog);
			TryGetMessagePackValue(StringTable.Lookup(-274387994), out string thisExecutableVersion);
			TryGetMessagePackValue(StringTable.Lookup(-274388451), out string plannedTargetInstallationVersion);
			TryGetMessagePackValue(StringTable.Lookup(-274388428), out BlipMetricBatch isForegroundUi);
			TryGetMessagePackValue(StringTable.Lookup(-274388437), out BlipMetricBatch isColdFileLocation);
			TryGetMessagePackValue(StringTable.Lookup(-274388391), out BlipMetricBatch isBlockWhenUpdating);
			TryGetMessagePackValue(StringTable.Lookup(-274388361), out Dictionary<string, string> currentSoftwareUpdateScriptPostUpdateVars);

			return new ConnectionConfig(
				errorLabelToShow,
				currentUpdaterStep,
				pipeEventLog,
				thisExecutableVersion,
				plannedTargetInstallationVersion,
				isForegroundUi,
				isColdFileLocation,
				isBlockWhenUpdating,
				currentSoftwareUpdateScriptPostUpdateVars);
		}
		catch
		{
			return null;
		}

		// Captures artificialResponse and returns false, with value left at default, when the key
		// is absent or deserialization throws.
		bool TryGetMessagePackValue<T>(string key, out T value)
		{
			value = default!;
			try
			{
				var value1 = artificialResponse.AttachedValues.GetValueOrDefault(key);
				if (value1 == null) return false;
				value = MessagePackSerializer.Deserialize<T>(value1);
				return true;
			}
			catch
			{
			}
			return false;
		}
	}
	
	private void BtnTestClick(object sender, RoutedEventArgs e)
	{
		// With post-increment, the first test entry gets 1 and later ones count up.
		AddUpgradeEntry($"{StringTable.Lookup(-274388381)}{serviceId++}", StringTable.Lookup(-274388370), StringTable.Lookup(-274388328));
	}

	public void SelectUpgrade(Guid nodeID)
	{
		// LastOrDefault takes the newest match. Entries whose ActualUpgradeStatusViewModel is null
		// never match, because the lifted comparison of null with a Guid is false.
		var vmModel = dummyCurrentUpgradesView.GetNodes().LastOrDefault(
			i => i.ViewModel.ActualUpgradeStatusViewModel?.NodeID == nodeID);

		if (vmModel != null)
		{
			// Selects first, then scrolls the node into view.
			upgradeTree.SelectedItem = vmModel;
			upgradeTree.BringItemIntoView(vmModel);
		}
	}

	/// <summary>
	/// Wraps the collection in its own type so the adapter can recognise the root by type alone.
	/// </summary>
	private sealed class RootNodeList
	{
		private readonly ObservableCollection<UpgradeNodeItem> nodes;

		public RootNodeList(ObservableCollection<UpgradeNodeItem> nodes)
		{
			this.nodes = nodes;
		}

		public ObservableCollection<UpgradeNodeItem> GetNodes()
		{
			return nodes;
		}
	}

	/// <summary>
	/// Leaf node of the tree, holding one entry's view model.
	/// </summary>
	private sealed class UpgradeNodeItem
	{
		private readonly CurrentUpgradeStatusServiceViewModel viewModel;

		public UpgradeNodeItem(CurrentUpgradeStatusServiceViewModel viewModel)
		{
			this.viewModel = viewModel;
		}

		public CurrentUpgradeStatusServiceViewModel ViewModel => viewModel;
	}

	private sealed class UpgradeTreeAdapter : TreeListBoxItemAdapter
	{
		/// <summary>
		/// Only the root list expands, so node items are always leaves.
		/// </summary>
		public override bool CanHaveChildren(TreeListBox ownerControl, object item)
		{
			return item is RootNodeList;
		}

		public override IEnumerable? GetChildren(TreeListBox ownerControl, object item)
		{
			var rootNodes = item as RootNodeList;
			// Any item other than the root list gets null, meaning no children.
			if (rootNodes == null)
			{
				return null;
			}

			return rootNodes.GetNodes();
		}
	}
}
