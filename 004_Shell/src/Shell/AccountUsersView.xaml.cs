namespace Shell {
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Reactive;
    using System.Reactive.Disposables;
    using System.Reactive.Linq;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Input;
    using DynamicData;
    using DynamicData.Binding;
    using ReactiveUI;
    using Obvilin.Console.Windows.Controls;
    using Obvilin.Backend.Client;
    using Obvilin.RelayCommunicationCommon;

    public sealed partial class AccountUsersView : AccountUsersViewBase {

        public AccountUsersView() {
            this.InitializeComponent();
            this.TrackingPanel.Attach(this.RootGrid, null, false);
            this.AddUserButton.CommandParameter = false;
            this.AddUserButton.Command = new ActiproSoftware.Windows.Input.DelegateCommand<bool>(this.AddUser);
            this.WhenActivated(this.BindView);
        }

        private async Task<bool?> DeleteSelectedUserAsync() {
            var selected = this.ViewModel.SelectedUserViewModel;
            if (selected == null) {
                return null;
            }
            Guid? existingUserId = selected.ExistingUserID;
            // A user that exists only in add mode has no ID, so nothing is sent and the result is
            // null.
            if (!existingUserId.HasValue) {
                return null;
            }
            var tracking = this.TrackingPanel.TrackItem(StringTable.Lookup(-274423382), default(TrackingKind), null);
            bool? result = await this.ViewModel.CurrentEditedObvilinAccount.RemoveUserAsync(existingUserId.GetValueOrDefault());
            tracking.Dispose();
            if (result == true) {
                // The selection is cleared only on a true result. A null or false result keeps the
                // edit panel open.
                this.ViewModel.SelectedUserViewModel = null;
            }
            return result;
        }

        private async Task<Guid?> SaveUserAsync() {
            var user = this.ViewModel.EffectiveEditingUserViewModel;
            if (user == null) {
                return null;
            }
            if (user.ModeIsAdd) {
                var addTracking = this.TrackingPanel.TrackItem(StringTable.Lookup(-274423357), default(TrackingKind), null);
                // Groups and tags are sent only when Included, but every service entry is sent
                // regardless of inclusion.
                var newDefinition = new DirectoryAccountUserEditModel(
                    user.Name,
                    user.Email,
                    user.InitialPassword,
                    (AccountInfoAccountUserPermission)(user.IsSuperadmin ? 1 : 0),
                    user.LicenseGroupPresenceEditorViewModels
                        .Where(g => g.Included)
                        .Select(g => new DirectoryAccountUserLicenseGroupPresence(g.LicenseGroupID, (AccountInfoServiceUserPermission)g.Permission))
                        .ToArray(),
                    user.TagPresenceEditorViewModels
                        .Where(t => t.Included)
                        .Select(t => new DirectoryAccountUserTagPresence(t.TagID, (AccountInfoServiceUserPermission)t.Permission))
                        .ToArray(),
                    user.ServicePresenceEditorViewModels
                        .Select(s => new DirectoryAccountUserNodePresence(s.ServiceNodeID, (AccountInfoServiceUserPermission)s.Permission))
                        .ToArray());
                Guid? newUserId = await this.ViewModel.CurrentEditedObvilinAccount.AddUserAsync(newDefinition);
                addTracking.Dispose();
                if (newUserId.HasValue) {
                    // Add mode ends only when an ID comes back. On null, the form keeps its values
                    // so the user can retry.
                    this.ViewModel.AddingUserViewModel = null;
                }
                return newUserId;
            }
            Guid? existingUserId = user.ExistingUserID;
            if (!existingUserId.HasValue) {
                return null;
            }
            Guid userId = existingUserId.GetValueOrDefault();
            var saveTracking = this.TrackingPanel.TrackItem(StringTable.Lookup(-274423308), default(TrackingKind), null);
            var definition = new DirectoryAccountUserEditModel(
                user.Name,
                user.Email,
                user.DoChangePassword ? user.ChangePassword : null,
                (AccountInfoAccountUserPermission)(user.IsSuperadmin ? 1 : 0),
                user.LicenseGroupPresenceEditorViewModels
                    .Where(g => g.Included)
                    .Select(g => new DirectoryAccountUserLicenseGroupPresence(g.LicenseGroupID, (AccountInfoServiceUserPermission)g.Permission))
                    .ToArray(),
                user.TagPresenceEditorViewModels
                    .Where(t => t.Included)
                    .Select(t => new DirectoryAccountUserTagPresence(t.TagID, (AccountInfoServiceUserPermission)t.Permission))
                    .ToArray(),
                user.ServicePresenceEditorViewModels
                    .Select(s => new DirectoryAccountUserNodePresence(s.ServiceNodeID, (AccountInfoServiceUserPermission)s.Permission))
                    .ToArray());
            bool? saved = await this.ViewModel.CurrentEditedObvilinAccount.UpdateUserAsync(userId, definition, user.DisableTwoFactorAuth);
            saveTracking.Dispose();
            if (saved == true) {
                this.ViewModel.SelectedUserViewModel = null;
            }
            // Callers get the user ID only for a confirmed save. A null or false result from the
            // service yields null.
            return saved == true ? userId : (Guid?)null;
        }

        private void UserListBox_MouseDoubleClick(
                object sender,
                MouseButtonEventArgs e) {
        }

        /// <summary>
        /// Add command is invoked.
        /// </summary>
        private void AddUser(bool _) {
            // Clearing the list selection first makes the selection subscription set
            // SelectedUserViewModel to null before the add form appears.
            this.UserListBox.SelectedItem = null;
            // A new user starts with no user, empty presence maps and no-op revert, with discard
            // and save wired to this view.
            base.ViewModel.AddingUserViewModel = new ObvilinAccountUserEditViewModel(
                null,
                new Dictionary<Guid, AuthTicket>(),
                new Dictionary<Guid, AuthTicket>(),
                new Dictionary<Guid, AuthTicket>(),
                ViewModel.CurrentEditedObvilinAccount,
                this.DiscardNewUser,
                () => {},
                this.SaveNewUserAsync);
        }

        private void DiscardNewUser() {
            this.ViewModel.AddingUserViewModel = null;
        }

        private async Task<Guid?> SaveNewUserAsync() {
            return await this.SaveUserAsync();
        }

        /// <summary>
        /// Performs binding between view and viewmodel using ReactiveUI API.
        /// </summary>
        /// 
        /// <remarks>
        /// This method is called when the page is known by its inner activation mechanism that a binding such
        /// as view to viewmodel and commands is needed. 
        /// </remarks>
        private void BindView(
                CompositeDisposable disposables) {
            IObservable<bool> observable;
            ReactiveCommand<Unit, bool?> deleteCommand;
            this.WhenAnyValue(
                    view => view.ViewModel.InAddMode)
                    .Subscribe(
                    _ => {});
            // Delete is enabled only while a user is selected and that user's
            // IsProtectedFromDemotionDeletion is false.
            observable = this.WhenAnyValue(
                    view => view.ViewModel.SelectedUserViewModel,
                    view => view.ViewModel.SelectedUserViewModel.IsProtectedFromDemotionDeletion)
                    .Select(
                    state => (state.Item1 != null) && (state.Item2 == false));
            deleteCommand = ReactiveCommand.CreateFromTask<bool?>(this.DeleteSelectedUserAsync, observable);
            this.SaveButton.Command = deleteCommand;
            this.WhenAnyValue(
                    view => view.ViewModel)
                    .Subscribe(
                    this.SetNetworkTracking);
            this.BindCommand(
                this.ViewModel, vm => vm.EffectiveEditingUserViewModel.DiscardAddCommand, view => view.DiscardAddButton);
            this.BindCommand(
                this.ViewModel, vm => vm.EffectiveEditingUserViewModel.RevertChangesCommand, view => view.RevertChangesButton);
            // The Create and Save buttons share one command. The ModeIsAdd bindings below show
            // only the pair that fits the current mode.
            this.BindCommand(
                this.ViewModel, vm => vm.EffectiveEditingUserViewModel.SaveChangesCommand, view => view.CreateUserButton);
            this.BindCommand(
                this.ViewModel, vm => vm.EffectiveEditingUserViewModel.SaveChangesCommand, view => view.SaveChangesButton);
            this.OneWayBind(
                this.ViewModel, vm => vm.EffectiveEditingUserViewModel.ModeIsAdd, view => view.RevertChangesButton.Visibility, isAdd => isAdd == false ? Visibility.Visible : Visibility.Hidden);
            this.OneWayBind(
                this.ViewModel, vm => vm.EffectiveEditingUserViewModel.ModeIsAdd, view => view.SaveChangesButton.Visibility, isAdd => isAdd == false ? Visibility.Visible : Visibility.Hidden);
            this.OneWayBind(
                this.ViewModel, vm => vm.EffectiveEditingUserViewModel.ModeIsAdd, view => view.DiscardAddButton.Visibility, isAdd => isAdd == false ? Visibility.Hidden : Visibility.Visible);
            this.OneWayBind(
                this.ViewModel, vm => vm.EffectiveEditingUserViewModel.ModeIsAdd, view => view.CreateUserButton.Visibility, isAdd => isAdd == false ? Visibility.Hidden : Visibility.Visible);
            this.OneWayBind(
                this.ViewModel, vm => vm.UserViewModels, view => view.UserListBox.ItemsSource, users => {
                    // Any user's Name change re-sorts the list. The 3 ms throttle folds a burst of
                    // changes into one re-sort, and the signal is marshalled to the dispatcher
                    // because the sorted collection feeds the ListBox.
                    var resort = users.Connect()
                        .WhenPropertyChanged(
                        p => p.Name)
                        .Throttle(
                        TimeSpan.FromMilliseconds(3))
                        .Select(
                        p => Unit.Default)
                        .ObserveOn(
                        this.Dispatcher);
                    ReadOnlyObservableCollection<UserViewModel> sortedUsers;
                    // The sort pipeline is tied to the activation's disposables, so the bound
                    // collection stops updating once the view is deactivated.
                    users.Connect()
                        .Sort(
                        SortExpressionComparer<UserViewModel>.Ascending(p => p.Name),
                        resort)
                        .Bind(
                        out sortedUsers)
                        .Subscribe()
                        .DisposeWith(disposables);
                    return sortedUsers;
                });
            // Every selection change builds a fresh edit view model, so unsaved edits to the
            // previously selected user are dropped.
            this.WhenAnyValue(
                    view => view.UserListBox.SelectedItem)
                    .Subscribe(
                    p => {
                    if ((this.ViewModel != null)) {
                        if ((p is UserViewModel userViewModel)) {
                            var newVm = this.CreateEditViewModel(userViewModel);
                            this.ViewModel.SelectedUserViewModel = newVm;
                        } else {
                            this.ViewModel.SelectedUserViewModel = null;
                        }
                    }
                })
                    .DisposeWith(disposables);
            // Visibility and the edit control are updated on the dispatcher, since this view model
            // can change after an awaited save or delete.
            this.WhenAnyValue(
                    view => view.ViewModel.EffectiveEditingUserViewModel)
                    .ObserveOnDispatcher()
                    .Subscribe(
                    vm => {
                    if ((vm == null)) {
                        this.NoSelectionLabel.Visibility = Visibility.Visible;
                        this.EditGrid.Visibility = Visibility.Hidden;
                        this.AddTitleLabel.Visibility = Visibility.Collapsed;
                        this.EditTitleLabel.Visibility = Visibility.Collapsed;
                        this.DetailsPanel.IsEnabled = true;
                        this.EditControl.ViewModel = null;
                    } else {
                        this.NoSelectionLabel.Visibility = Visibility.Hidden;
                        this.EditGrid.Visibility = Visibility.Visible;
                        this.AddTitleLabel.Visibility = vm.ModeIsAdd ? Visibility.Visible : Visibility.Collapsed;
                        this.EditTitleLabel.Visibility = vm.ModeIsAdd ? Visibility.Collapsed : Visibility.Visible;
                        // The lookup supplies the title text when OriginalName is null.
                        this.OriginalNameRun.Text = vm.OriginalName ?? StringTable.Lookup(-274358661);
                        // The user list is disabled during add, so the selection cannot change
                        // while a new user is being entered.
                        this.DetailsPanel.IsEnabled = vm.ModeIsAdd == false;
                        this.EditControl.ViewModel = vm;
                    }
                })
                    .DisposeWith(disposables);
        }

        private void SetNetworkTracking(
                ObvilinAccountUsersViewModel viewModel) {
            if ((viewModel != null)) {
                // The tracking panel is handed to each view model that gets assigned. A null view
                // model is skipped.
                viewModel.NetworkTracking = this.TrackingPanel;
            }
        }

        private ObvilinAccountUserEditViewModel CreateEditViewModel(
                UserViewModel user) {
            return new ObvilinAccountUserEditViewModel(
                user,
                base.ViewModel.CurrentEditedObvilinAccount.GetLicenseGroupPresences(
                    user.UserID),
                base.ViewModel.CurrentEditedObvilinAccount.GetTagPresences(
                    user.UserID),
                base.ViewModel.CurrentEditedObvilinAccount.GetServicePresences(
                    user.UserID),
                base.ViewModel.CurrentEditedObvilinAccount,
                () => {},
                () => {
                // Revert rebuilds the edit view model from the same UserViewModel, reloading its
                // group, tag and service presence and replacing any edits.
                base.ViewModel.SelectedUserViewModel = this.CreateEditViewModel(
                    user);
            },
                this.SaveExistingUserAsync);
        }

        private async Task<Guid?> SaveExistingUserAsync() {
            return await this.SaveUserAsync();
        }
    }
}
