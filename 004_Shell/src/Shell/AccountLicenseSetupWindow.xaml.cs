/*
 * Runs a setup wizard that walks the user from choosing an account to picking a license group and
 * a target node, then posts the chosen node and closes. Page-selecting handlers prepare each page
 * as it is entered. Selection handlers store the current choice in the three selected* fields and
 * enable or disable that page's Next button, so later pages read those fields rather than the
 * controls. License data is loaded on a thread pool task by AccountLoader; its results and any
 * failure are marshalled back to the dispatcher before touching controls. Nested helper classes
 * hold per-operation state and cached delegates for the handlers.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ActiproSoftware.Windows.Controls.Wizard;
using Microsoft.Win32;
using ReactiveUI;
using Obvilin.RelayCommunicationCommon;
using Obvilin.Service.Shared;
using Obvilin.Console.Common.Connections;

namespace Shell;

public sealed partial class AccountLicenseSetupWindow : Window
{
    /// <summary>
    /// Holds the account-list subscription only while the account-select page is shown; assigning a
    /// new Disposable disposes the previous one, so re-entering the page never leaves two
    /// subscriptions writing to accountList.
    /// </summary>
    private readonly SerialDisposable pageSubscription = new();

    /// <summary>
    /// Pairs an account with one of its license groups plus the display label; instances are built
    /// by AccountGroupMatcher.CreateSetUpTarget and shown in groupComboBox.
    /// </summary>
    public record AccountLicenseGroupToSetUpWith(
        AccountSummary Account, LicenseGroupSummary LicenseGroup,
        string Label
    );

    /// <summary>
    /// Set by ApplyState and read later by OnWizardHelp to choose the help target.
    /// </summary>
    private SetupMode mode;

    /// <summary>
    /// Must be assigned before the account-select page is entered, because
    /// OnAccountSelectPageSelecting dereferences it without a null check.
    /// </summary>
    public ICurrentValue<ImmutableList<EndpointItemViewModel>> AccountGroupsSource { get; internal set; }

    /// <summary>
    /// Null whenever the list has no EndpointItemViewModel selected, which is also when the page's
    /// Next button is disabled.
    /// </summary>
    private EndpointItemViewModel? selectedAccountNode;

    private EndpointItemViewModel? selectedTargetNode;

    private AccountLicenseGroupToSetUpWith? selectedAccountLicenseGroup;

    public AccountLicenseSetupWindow()
    {
        InitializeComponent();

        viewHost.Attach(rootGrid, null, false);
    }

    /// <summary>
    /// Only Login and Setup change the wizard texts; any other value is still stored in mode but
    /// leaves the texts as they were.
    /// </summary>
    public void ApplyState(SetupMode a)
    {
        mode = a;

        switch (a)
        {
            case SetupMode.Login:
                setUpWizard.WindowTitleBaseText = StringTable.Lookup(-274442458);
                welcomePage.Caption = StringTable.Lookup(-274442424);
                welcomePage.Description = StringTable.Lookup(-274442365);
                break;
            case SetupMode.Setup:
                setUpWizard.WindowTitleBaseText = StringTable.Lookup(-274442623);
                welcomePage.Caption = StringTable.Lookup(-274442588);
                welcomePage.Description = StringTable.Lookup(-274442504);
                break;
        }
    }

    private void OnFirstHyperlinkClick(object a, RoutedEventArgs b) { ExternalLauncher.Open(StringTable.Lookup(-274443864), false); }

    private void OnSecondHyperlinkClick(object a, RoutedEventArgs b) { ExternalLauncher.Open(StringTable.Lookup(-274443781), false); }

    private void OnAccountPageSelecting(object? a, WizardSelectedPageChangeEventArgs b)
    {
        // Re-initialized on every entry to the page, and the Completed callback is replaced each
        // time rather than added.
        loadingIndicator.Initialize(App.Current().GetDirectoryClient());

        loadingIndicator.Completed = () =>
        {
            // Advances only if the user is still on the account page when loading finishes, so a
            // late completion does not pull them off a page they moved to.
            if (setUpWizard.SelectedPage == accountPage)
                setUpWizard.SelectedPage = licensePage;
        };
    }

    private void OnSummaryPageBackSelecting(object? a, WizardSelectedPageChangeEventArgs b)
    {
        // The ??= stores the no-op delegate in a static field on first use, so later calls reuse
        // the same instance.
        summaryView.RegistrationStarted = DelegateCache.resetAction ??= DelegateCache.Instance.DoNothing;

        // The callback itself checks that summaryPageBack is still selected before jumping to the
        // license page.
        summaryView.LoginCompleted = ShowLicensePageAfterLogin;
    }

    private void OnChoicePageSelecting(object? a, WizardSelectedPageChangeEventArgs b)
    {
        var (nodeCount, _) = GetNodeCounts();

        // With no nodes, cancel is pointed at the note page instead of the license page; the
        // parameter is the page's name.
        if (nodeCount == 0)
        {
            cancelCommandButton.CommandParameter = notePage.Name;
            return;
        }

        cancelCommandButton.CommandParameter = licensePage.Name;
    }

    private void OnAccountSelectPageSelecting(object? a, WizardSelectedPageChangeEventArgs b)
    {
        // ObserveOnDispatcher is needed because the source may publish on another thread, while
        // ItemsSource must be set on the UI thread.
        pageSubscription.Disposable = AccountGroupsSource.AsObservable()
                                                         .Select(DelegateCache.nodeListProjector ??= DelegateCache.Instance.ToNodeList)
                                                         .ObserveOnDispatcher()
                                                         .Subscribe(c =>
                                                         {
                                                             accountList.ItemsSource = c;
                                                         });
    }

    private void OnAccountSelectPageUnselected(object? a, WizardSelectedPageChangeEventArgs b)
    {
        // Ends the subscription so the list stops updating once the page is left.
        pageSubscription.Disposable = null;
    }

    private void OnAccountListSelectionChanged(object a, SelectionChangedEventArgs b)
    {
        if (accountList.SelectedItem is EndpointItemViewModel selectedItem)
        {
            selectedAccountNode = selectedItem;
            accountSelectPage.NextButtonEnabled = true;
        }
        else
        {
            selectedAccountNode = null;
            accountSelectPage.NextButtonEnabled = false;
        }
    }

    /// <summary>
    /// Returns a child of Lifetime.Forever that ends when the wizard moves to any page other than
    /// the one given, or when the wizard is cancelled; each handler detaches itself from its event
    /// before disposing.
    /// </summary>
    private Lifetime CreatePageScope(WizardPage a)
    {
        var subscription = new PageChangeHandler
        {
            page = a,
            owner = this,
            subscription = Lifetime.Forever.SubLifetime(),
        };

        setUpWizard.SelectedPageChanged += subscription.OnSelectedPageChanged;
        setUpWizard.Cancel              += subscription.OnCancel;

        return subscription.subscription;
    }

    private void OnSummaryPageSelecting(object? a, WizardSelectedPageChangeEventArgs b)
    {
        // Both selections are required; if either is missing the caption and finish title keep
        // whatever text they last had.
        if (selectedTargetNode is { } node && selectedAccountLicenseGroup is not null)
        {
            summaryPage.Caption = StringTable.Lookup(-274444278) + node.MajorDetail + StringTable.Lookup(-274444225);
            finishCommandButton.Title = StringTable.Lookup(-274400190) + node.MajorDetail;
        }
    }

    private void OnFinishClick(object a, RoutedEventArgs b)
    {
        // Publishes the chosen target node on the message bus before closing the window.
        MessageBus.Current.SendMessage(new AppHost.ValueRecord(selectedTargetNode), null);
        Close();
    }

    private void OnGroupComboBoxSelectionChanged(object a, SelectionChangedEventArgs b)
    {
        if (groupComboBox.SelectedItem is AccountLicenseGroupToSetUpWith selectedItem)
        {
            selectedAccountLicenseGroup = selectedItem;
            licensePage.NextButtonEnabled = true;
        }
        else
        {
            selectedAccountLicenseGroup = null;
            licensePage.NextButtonEnabled = false;
        }
    }

    private void OnLicensePageSelecting(object? a, WizardSelectedPageChangeEventArgs b)
    {
        // A new loader is created on each entry to the page, so revisiting the license page starts
        // a fresh load.
        var loader = new AccountLoader { owner = this };

        loadingText.Visibility   = Visibility.Visible;
        errorText.Visibility     = Visibility.Collapsed;
        // Resets the page to its loading state, so an error shown by a previous failed attempt is
        // hidden again.
        groupHintText.Visibility = retryCommandButton.Visibility = Visibility.Collapsed;
        loader.loadOperation     = viewHost.TrackItem(StringTable.Lookup(-274426439), TrackingKind.Default, null);
        // The continuation runs only when the load faults; a successful load updates the page
        // through ShowLoadedAccounts, which the loader posts to the dispatcher.
        _                        = Task.Run(() => loader.LoadAccountsAsync()).ContinueWith(t =>
        {
            // Reading Exception marks the fault as observed, so it is not reported as an
            // unobserved task exception.
            _ = t.Exception;
            // The continuation runs on a thread pool thread, so the visibility changes are posted
            // to the dispatcher.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                loadingText.Visibility        = Visibility.Collapsed;
                errorText.Visibility          = Visibility.Visible;
                retryCommandButton.Visibility = Visibility.Visible;
            }));
        }, TaskContinuationOptions.OnlyOnFaulted);
    }

    private void OnSaveLicenseClick(object a, RoutedEventArgs b)
    {
        // Nothing happens unless a license group is selected and encoding returns bytes; the
        // payload is built from the group's key and a true flag.
        if (selectedAccountLicenseGroup is { } target
         && LicenseFileFormat.Encode(new LicenseFileFormat.Payload(target.LicenseGroup.GetKey(), true)) is { } licenseBytes)
        {
            var sfd = new SaveFileDialog
            {
                FileName = StringTable.Lookup(-274444195),
                Filter   = StringTable.Lookup(-274444163),
            };

            // ShowDialog returns bool?, so comparing with true treats both cancel and null as "do
            // not save".
            if (sfd.ShowDialog() == true)
            {
                var filename = sfd.FileName;

                // Replaces any existing file at that path, and write errors are not caught here.
                File.WriteAllBytes(filename, licenseBytes);

                // Only a Yes answer starts the external process; any other answer leaves the saved
                // file as it is.
                if (MessageBoxHelper.Ask(StringTable.Lookup(-274444125), StringTable.Lookup(-274414303),
                        StringTable.Lookup(-274444036), StringTable.Lookup(-274409940)) == MessageBoxResult.Yes)
                {
                    // The chosen file path is inserted between two table strings to form the
                    // command-line arguments.
                    var arguments = StringTable.Lookup(-274444052) + filename + StringTable.Lookup(-274382368);

                    Process.Start(new ProcessStartInfo
                    {
                        FileName  = StringTable.Lookup(-274443517),
                        Arguments = arguments,
                    });
                }
            }
        }
    }

    private void OnGroupListSelectionChanged(object a, SelectionChangedEventArgs b)
    {
        if (groupList.SelectedItem is EndpointItemViewModel selectedItem)
        {
            selectedTargetNode = selectedItem;
            targetPage.NextButtonEnabled = true;
        }
        else
        {
            selectedTargetNode = null;
            targetPage.NextButtonEnabled = false;
        }
    }

    private void OnNotePageSelecting(object? a, WizardSelectedPageChangeEventArgs b)
    {
        var (nodeCount, licensedCount) = GetNodeCounts();

        // Visible only when nodes exist but none are licensed: counts (3, 0) show the note, while
        // (0, 0) and (3, 1) hide it.
        noteText.Visibility = nodeCount > 0 && licensedCount == 0 ? Visibility.Visible : Visibility.Collapsed;
    }

    private void OnWizardHelp(object a, RoutedEventArgs b)
    {
        var pipeline = App.Current().GetPipeline();

        // Any mode other than Login, including Setup, selects the second help target.
        var v = mode == SetupMode.Login ? StringTable.Lookup(-274443508) : StringTable.Lookup(-274443473);

        pipeline.Navigate(v);
    }

    private void OnAccountListDoubleClick(object a, MouseButtonEventArgs b)
    {
        // ContainerFromElement walks up from the clicked element to its ListBoxItem; the pattern
        // requires a selected item holding an EndpointItemViewModel, so double-clicking empty
        // space does not advance.
        if (ItemsControl.ContainerFromElement(a as ListBox, b.OriginalSource as DependencyObject) is ListBoxItem
            {
                Content: EndpointItemViewModel, IsSelected: true
            })
            setUpWizard.GoToNextPage();
    }

    private void OnGroupListDoubleClick(object a, MouseButtonEventArgs b)
    {
        // Same rule as the account list, applied to the group list.
        if (ItemsControl.ContainerFromElement(a as ListBox, b.OriginalSource as DependencyObject) is ListBoxItem
            {
                Content: EndpointItemViewModel, IsSelected: true
            })
            setUpWizard.GoToNextPage();
    }

    private void ShowLicensePageAfterLogin()
    {
        // Ignores a login completion that arrives after the user has left summaryPageBack.
        if (setUpWizard.SelectedPage == summaryPageBack)
            setUpWizard.SelectedPage = licensePage;
    }

    /// <summary>
    /// Holds the state for applying a license group to one node and then finding that node again
    /// among the refreshed accounts.
    /// </summary>
    private sealed class LicenseSetUpClosure
    {
        public AccountLicenseGroupToSetUpWith setUpTarget = null!;

        public AccountLicenseSetupWindow owner = null!;

        public MutableCurrentValue<IServiceConfigurationConnection?> updateSubject = null!;

        public Lifetime licenseSubscription = null!;

        public Guid nodeId;

        public Lifetime accountSubscription = null!;

        public Action<IServiceConfigurationConnection>? onUpdate;

        public Func<EndpointItemViewModel, bool>? nodeMatcher;

        internal void OnUpdate(IServiceConfigurationConnection? a)
        {
            // Null connections are dropped, so updateSubject only ever receives non-null values.
            if (a is not null)
                updateSubject.Update(a);
        }

        internal void OnLicenseCompleted(IServiceConfigurationConnection a)
        {
            // The license subscription is disposed before ApplyLicense is called, ending it before
            // the license is applied.
            licenseSubscription.Dispose();
            a.ApplyLicense(setUpTarget.LicenseGroup.GetKey(), true);
        }

        internal void OnAccountsLoaded(ImmutableList<EndpointItemViewModel> a)
        {
            var action = new NodeSelectionAction { context = this };

            // The matcher is created on first use and requires both the node ID and the license
            // group ID to match setUpTarget.
            action.matchedNode = a.FirstOrDefault(nodeMatcher ??= MatchesNodeGroup);

            if (action.matchedNode != null)
            {
                // Once a match is found the account subscription is disposed, so later account
                // updates cannot repeat the selection.
                accountSubscription.Dispose();

                // The match is applied on the UI thread, because ApplyMatchedNode reads and
                // changes wizard controls.
                owner.Dispatcher.BeginInvoke(new Action(action.ApplyMatchedNode));
            }
        }

        internal bool MatchesNodeGroup(EndpointItemViewModel a) =>
            a.NodeID == nodeId && a.LicenseGroupIDGroupKey.LicenseGroupID == setUpTarget.LicenseGroup.LicenseGroupID;
    }

    private sealed partial class AccountLoadContext
    {
        /// <summary>
        /// Filled by AccountLoader.LoadAccountsAsync and read when ShowLoadedAccounts runs on the
        /// dispatcher.
        /// </summary>
        public List<AccountSummary> accounts = null!;

        public List<LicenseGroupSummary> licenseGroups = null!;

        public AccountLoader loader = null!;

        public Func<AccountSummary, IEnumerable<AccountLicenseGroupToSetUpWith>>? groupsForAccount;
    }

    private sealed partial class DelegateCache
    {
        /// <summary>
        /// A single shared instance; each static field below caches a delegate bound to it,
        /// assigned lazily with ??= at the call site.
        /// </summary>
        public static readonly DelegateCache Instance = new();

        public static Action? resetAction;

        public static Func<long?, bool>? hasValueFilter;

        public static Func<EndpointItemViewModel, bool>? nodeFilter;

        public static Func<ImmutableList<EndpointItemViewModel>, IReadOnlyList<EndpointItemViewModel>>? nodeListProjector;

        public static Func<IServiceConfigurationConnection?, bool>? notNullFilter;

        public static Func<AccountSummary, string>? accountNameSelector;

        public static Func<AccountSummary, string>? accountLabelSelector;

        public static Func<LicenseGroupSummary, string>? groupNameSelector;

        public static Func<EndpointItemViewModel, Guid>? nodeIdSelector;

        public static Func<EndpointItemViewModel, string>? majorDetailSelector;

        internal void DoNothing() { }

        internal bool HasLongValue(long? a) => a.HasValue;

        /// <summary>
        /// True only for nodes whose group key equals LicenseGroupKey.None().
        /// </summary>
        internal bool MatchesLicenseGroupId(EndpointItemViewModel a) => a.LicenseGroupIDGroupKey == LicenseGroupKey.None();

        internal bool IsNotNull(IServiceConfigurationConnection? a) => a is not null;

        internal string GetAccountName(AccountSummary a) => a.GetName();

        internal string GetAccountLabel(AccountSummary a) => a.GetLabel();

        internal string GetGroupName(LicenseGroupSummary a) => a.GetName();

        internal Guid GetNodeId(EndpointItemViewModel a) => a.NodeID;

        internal string GetMajorDetail(EndpointItemViewModel a) => a.MajorDetail;
    }

    private sealed class LicenseGroupFilter
    {
        public AccountLicenseSetupWindow owner = null!;

        public Guid licenseGroupId;

        public HashSet<Guid> excludedNodeIds = null!;

        public Func<EndpointItemViewModel, bool>? groupMatcher;

        internal bool MatchesGroupId(EndpointItemViewModel a) =>
            a.LicenseGroupIDGroupKey.LicenseGroupID == licenseGroupId;

        /// <summary>
        /// A node passes only if its ID is not in excludedNodeIds and its license group ID equals
        /// licenseGroupId.
        /// </summary>
        internal bool MatchesGroupIdExcludingNodes(EndpointItemViewModel a) =>
            !excludedNodeIds.Contains(a.NodeID) && a.LicenseGroupIDGroupKey.LicenseGroupID == licenseGroupId;
    }

    private sealed class SuperuserAccountFilter
    {
        public AppContext2 accountService = null!;

        /// <summary>
        /// Returns the entry's ID only when the owner's account is found and its role level is
        /// Superuser; otherwise it returns null.
        /// </summary>
        internal long? ResolveSuperuserAccountId(AccountEntry a)
        {
            var match = accountService.FindAccount(a.GetRecord().Owner.AccountKey).Value;

            if (match is { } found && found.Item1.GetRole().Level == AuthenticationTicketUserPermission.Superuser)
                return a.GetId();

            return default;
        }
    }

    private sealed class AccountLoader
    {
        public AccountLicenseSetupWindow owner = null!;

        public TrackingHandle loadOperation = null!;

        /// <summary>
        /// Accounts are loaded one after another, so a failure in any LoadAsync faults the whole
        /// task, and the error text and retry button appear through the caller's OnlyOnFaulted
        /// continuation.
        /// </summary>
        internal async Task LoadAccountsAsync()
        {
            var context = new AccountLoadContext { loader = this };
            var tracker = App.Current().GetActivityTracker();
            var editedAccounts = EditedAccount.CreateAll(tracker.GetStore().GetSnapshot().Value.GetAccounts(tracker),
                tracker.GetOptions(), tracker, App.Current().ActiveTarget);

            context.accounts      = new List<AccountSummary>();
            context.licenseGroups = new List<LicenseGroupSummary>();

            foreach (var editedAccount in editedAccounts)
            {
                await editedAccount.LoadAsync(App.Current().GetDirectoryClient(), null);

                context.accounts.Add(new AccountSummary(editedAccount.GetName(), editedAccount.GetLabel(), editedAccount.GetId()));

                foreach (var node in editedAccount.GetLicenseTree().Items)
                {
                    // Nodes whose scope is LicenseContainer are skipped; every other node becomes
                    // a LicenseGroupSummary tagged with its account's ID.
                    if (node.GetScope() != LicenseScope.LicenseContainer)
                        context.licenseGroups.Add(new LicenseGroupSummary(editedAccount.GetId(), node.Name, node.LicenseGroupID,
                            node.IsTrial(), node.Edition));
                }
            }

            // Awaiting the DispatcherOperation means the task completes only after
            // ShowLoadedAccounts has run on the UI thread.
            await owner.Dispatcher.BeginInvoke(new Action(context.ShowLoadedAccounts));
        }
    }

    private sealed class PageChangeHandler
    {
        public WizardPage page = null!;

        public AccountLicenseSetupWindow owner = null!;

        public Lifetime subscription = null!;

        internal void OnSelectedPageChanged(object? a, WizardSelectedPageChangeEventArgs b)
        {
            // Any page change away from the watched page detaches this handler and ends the
            // lifetime; a change to the same page is ignored.
            if (b.NewSelectedPage != page)
            {
                owner.setUpWizard.SelectedPageChanged -= OnSelectedPageChanged;

                subscription.Dispose();
            }
        }

        internal void OnCancel(object a, RoutedEventArgs b)
        {
            owner.setUpWizard.Cancel -= OnCancel;

            subscription.Dispose();
        }
    }

    private sealed class NodeSelectionAction
    {
        public EndpointItemViewModel? matchedNode;

        public LicenseSetUpClosure context = null!;

        internal void ApplyMatchedNode()
        {
            var owner = context.owner;

            // Applies the match only if the wizard is still on the group-select page; otherwise
            // the match is dropped.
            if (owner.setUpWizard.SelectedPage == owner.groupSelectPage)
            {
                owner.selectedTargetNode = matchedNode;
                owner.setUpWizard.SetSelectedPage(owner.summaryPage, (WizardPageSelectionFlags)6);
            }
        }
    }

    private sealed class AccountGroupMatcher
    {
        public AccountSummary account = null!;

        public bool useSimpleLabel;

        /// <summary>
        /// Matches a license group to this account by comparing account IDs.
        /// </summary>
        internal bool MatchesAccount(LicenseGroupSummary a) => a.GetAccountId() == account.GetId();

        internal AccountLicenseGroupToSetUpWith CreateSetUpTarget(LicenseGroupSummary a)
        {
            string label;

            // The full label joins the account name and label with the group name, adding a suffix
            // for trial groups; the simple label stops after the account label.
            if (!useSimpleLabel)
                label = account.GetName() + StringTable.Lookup(-274395872) + account.GetLabel() + StringTable.Lookup(-274394536) +
                        a.GetName() + (a.IsTrial() ? StringTable.Lookup(-274441552) : string.Empty);
            else
                label = account.GetName() + StringTable.Lookup(-274395872) + account.GetLabel();

            return new AccountLicenseGroupToSetUpWith(account, a, label);
        }
    }
}
