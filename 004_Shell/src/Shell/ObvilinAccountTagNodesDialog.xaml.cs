/*
 * Lets the user edit which service nodes are linked to the currently selected tag of the Obvilin
 * account being edited. Activation subscriptions keep the header label, the dialog's enabled
 * state, the node list and the Remove button in step with the view model. Opening the popup fills
 * a picker with Obvilin-protocol nodes that the tag does not yet have. Confirming the picker
 * connects them, and the Remove button disconnects the selected rows. Each save runs on a
 * background task under a busy indicator. Only after the account call reports true is the tag's
 * ConnectedNodes array replaced, and that replacement runs back on the dispatcher.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using ActiproSoftware.Windows;
using ActiproSoftware.Windows.Controls;
using DynamicData;
using ReactiveUI;
using Obvilin.Console.Windows.Controls;
using Obvilin.ProtocolModel;

namespace Shell
{
    /// <summary>
    ///     Interaction logic for ObvilinAccountTagNodesDialog.xaml
    /// </summary>
    public sealed partial class ObvilinAccountTagNodesDialog : ObvilinAccountTagNodesDialogBase
    {
        public ObvilinAccountTagNodesDialog()
        {
            InitializeComponent();
            // The busy indicators created later through Host.TrackItem rely on this attachment to
            // the layout panel.
            this.Host.Attach(this.LayoutPanel, null, false);
            this.WhenActivated((CompositeDisposable disposables) =>
            {
                this.WhenAnyValue(i => i.ViewModel.SelectedTagViewModel)
                    .Subscribe(i =>
                    {
                        // When no tag is selected, the whole dialog is disabled so neither add nor
                        // remove can run without a tag.
                        if (i == null)
                        {
                            this.TagLabel.Content = "Select an existing tag please.";
                            this.IsEnabled = false;
                        }
                        else
                        {
                            this.TagLabel.Content = $"Selected tag: \"{i.TagName}\" (no unsaved changes).";
                            this.IsEnabled = true;
                        }
                    });
                this.OneWayBind(
                    this.ViewModel,
                    i => i.ConnectedServices,
                    i => i.NodeList.ItemsSource);

                this.NodeList.Events()
                    .SelectionChanged
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Subscribe(i =>
                    {
                        // Remove is enabled only while at least one row is selected, which matches
                        // the early return in the click handler.
                        bool res = this.NodeList.SelectedItems.Count > 0;
                        this.RemoveButton.IsEnabled = res;
                    });
            });
        }

        private void PopupButton_OnPopupClosed(object sender, RoutedEventArgs e)
        {
        }

        private void PopupButton_OnPopupOpening(object sender, CancelRoutedEventArgs e)
        {
            var selectedTag = this.ViewModel.SelectedTagViewModel;
            // Only nodes from the service-node cache that are not already connected are
            // candidates. For example, with cache keys {A,B,C} and connected {A}, the candidates
            // are B and C.
            var available = this.ViewModel.ServiceNodes.Keys.Where(i => !selectedTag.ConnectedNodes.Contains(i));
            var result = available.Select(i =>
            {
                var inResult = this.ViewModel.ServiceNodes.Lookup(i);
                // Only nodes that still resolve in the cache and use the Obvilin protocol are
                // offered; the rest become null and are dropped by OfType below.
                return inResult.HasValue && inResult.Value.ProtocolKind == ServiceNodeProtocolKind.Obvilin
                    ? (ServiceNodeItem?) new ServiceNodeItem(
                        inResult.Value.ServiceNodeID,
                        inResult.Value.Name)
                    : null;
            });
            this.Picker.LoadServiceNodes(
                result
                    .OfType<ServiceNodeItem>()
                    .ToArray(),
                selectedItems =>
                {
                    // The tag ID and account are read before Task.Run, so the background save uses
                    // the values present at confirmation time.
                    var tagID = selectedTag.TagID;
                    var busy = this.Host.TrackItem("正在保存", TrackingKind.Default, null);
                    var account = this.ViewModel.CurrentEditedObvilinAccount;
                    // The popup is closed right away without waiting for this save. The busy
                    // indicator is the only sign that the save is still running.
                    Task.Run(async () =>
                    {
                        if (await account.ConnectSelectedNodeIDs(tagID, selectedItems) == true)
                        {
                            Dispatcher.BeginInvoke(() =>
                            {
                                // Distinct stops duplicates from appearing when the picker returns
                                // an ID the array already holds. For example, existing {A,B} plus
                                // selected {B,C} gives {A,B,C}.
                                this.ViewModel.SelectedTagViewModel.ConnectedNodes
                                    = this.ViewModel.SelectedTagViewModel.ConnectedNodes
                                        .Concat(selectedItems)
                                        .Distinct()
                                        .ToArray();
                            });
                        }
                        busy.Dispose();
                    });
                    this.TagPopup.IsPopupOpen = false;
                },
                () => { this.TagPopup.IsPopupOpen = false; });
        }

        /// <summary>
        /// Wraps a node's ID and name in the ServiceNodeInfo shape that the picker accepts.
        /// </summary>
        private sealed class ServiceNodeItem : ServiceNodeInfo
        {
            public ServiceNodeItem(Guid serviceNodeID, string name)
            {
                this.ServiceNodeID = serviceNodeID;
                this.Name = name;
            }

            public Guid ServiceNodeID { get; }

            public string Name { get; }
        }
        
        private void RemoveSelectedButton_OnClick(object sender, RoutedEventArgs e)
        {
            var selectedItems = this.NodeList.SelectedItems;
            if (selectedItems.Count <= 0) return;

            // Selected items that are not NodeNameEntry rows are ignored, so they do not add IDs
            // to the request.
            var castedItems = selectedItems.OfType<NodeNameEntry>();
            var serviceNodeIDs = castedItems.Select(i => i.NodeID).ToArray();
            var tagID = this.ViewModel.SelectedTagViewModel.TagID;

            var busy = this.Host.TrackItem("正在保存", TrackingKind.Default, null);
            var account = this.ViewModel.CurrentEditedObvilinAccount;
            
            Task.Run(async () =>
            {
                bool? result = await account.DisconnectSelectedNodeIDs(tagID, serviceNodeIDs.ToImmutableHashSet());
                if (result == true)
                {
                    // The ConnectedNodes change goes through the dispatcher because this code runs
                    // on a pool thread. Except removes the disconnected IDs and also drops
                    // duplicates: {A,B,C} minus {B} gives {A,C}.
                    Dispatcher.BeginInvoke(
                        () => { this.ViewModel.SelectedTagViewModel.ConnectedNodes
                            = this.ViewModel.SelectedTagViewModel.ConnectedNodes.Except(serviceNodeIDs).ToArray(); });
                }
                busy.Dispose();
            });
        }
    }
}
