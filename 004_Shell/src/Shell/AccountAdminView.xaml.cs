/*
 * Hosts the account administration tabs and keeps a loading item tracked by componentLoader
 * whenever ViewModel is null. The constructor tracks that item at once and sets three tabs'
 * visibility. While the view is active, each child view's ViewModel is bound to the matching
 * property, and a ViewModel watcher disposes or recreates the loading item; all of these are
 * disposed when the view deactivates.
 */
#nullable enable
using ReactiveUI;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using ReactiveUI.Fody.Helpers;
using Obvilin.Console.Windows.Controls;

namespace Shell
{
    public sealed partial class AccountAdminView : AccountAdminViewBase
    {
        public AccountAdminView()
        {
            InitializeComponent();

            componentLoader.Attach(adminRoot, null, true);
            // Tracked before any ViewModel exists; the subscription below captures loadingHandle
            // and disposes or replaces it.
            TrackingHandle? loadingHandle = componentLoader.TrackItem(StringTable.Lookup(-274426439), TrackingKind.Default, null);
            Activation = loadingHandle.GetNode();

            // Visibility is decided once here; Collapsed also removes a tab from layout.
            distributedBlockTab.Visibility = DefaultItems.ShowDistributedBlock() ? Visibility.Visible : Visibility.Collapsed;
            sharedBlockTab.Visibility = DefaultItems.ShowSharedBlock() ? Visibility.Visible : Visibility.Collapsed;
            tagsTab.Visibility = DefaultItems.ShowIPLists() ? Visibility.Visible : Visibility.Collapsed;

            this.WhenActivated(disposable =>
            {
                this.Bind(ViewModel, x => x.UsersViewModel, x => x.userView.ViewModel).DisposeWith(disposable);
                this.Bind(ViewModel, x => x.TagsViewModel, x => x.tagView.ViewModel).DisposeWith(disposable);
                this.Bind(ViewModel, x => x.AccountInformationViewModel, x => x.informationView.ViewModel).DisposeWith(disposable);
                this.Bind(ViewModel, x => x.LicenseGroupViewModel, x => x.licenseGroupView.ViewModel).DisposeWith(disposable);
                this.Bind(ViewModel, x => x.DistributedBlockViewModel, x => x.distributedBlockView.ViewModel).DisposeWith(disposable);
                this.Bind(ViewModel, x => x.SharedBlockViewModel, x => x.sharedBlockView.ViewModel).DisposeWith(disposable);
                this.Bind(ViewModel, x => x.IPListViewModel, x => x.ipListView.ViewModel).DisposeWith(disposable);

                // WhenAnyValue emits the current value on subscribe, so a ViewModel already
                // present at activation clears the loading item immediately.
                this.WhenAnyValue(x => x.ViewModel).Subscribe(viewModel =>
                    {
                        if (viewModel == null)
                        {
                            // Prevents a second tracking item when a null arrives while the
                            // constructor's handle still exists.
                            if (loadingHandle == null)
                            {
                                loadingHandle = componentLoader.TrackItem(StringTable.Lookup(-274426439), TrackingKind.Default, null);
                                Activation = loadingHandle.GetNode();
                            }
                        }
                        else
                        {
                            // Nulling the handle lets a later null ViewModel create a fresh item.
                            loadingHandle?.Dispose();
                            Activation = null;

                            loadingHandle = null;
                        }
                    })
                    .DisposeWith(disposable);
            });
        }

        /// <summary>
        /// Node of the current loading item, or null once a ViewModel is set.
        /// </summary>
        public TrackingNode? Activation { get; private set; }

        public AccountStatusModel AccountStatus { get; internal set; }
    }
}
