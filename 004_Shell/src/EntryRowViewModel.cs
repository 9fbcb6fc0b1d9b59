/*
 * Presents one account-and-license-group heading row over a live list of endpoint items. The
 * constructor mirrors the incoming list into a read-only collection and builds a sortable view
 * with one sort key per column. It also builds a WPF header visual whose text runs bind to the
 * name properties and whose badge shows the item count. When both an account source and a group
 * source exist, their latest values are combined on the main-thread scheduler and passed to
 * ProcessEntryStatus. That method rewrites the names and raises change notifications so the bound
 * runs and detail columns refresh.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;
using DynamicData;
using DynamicData.Binding;
using ReactiveUI;
using Shell;
using Obvilin.Console.Common.Connections;
using Obvilin.Known;

/// <summary>
/// Exposes detail properties with the same names the item columns use (OSDetail, VersionDetail,
/// IPv4Address and others), filled here from the names or with fixed empty values.
/// </summary>
public sealed class EntryRowViewModel : ViewModelBase, INotifyPropertyChanged
{
    private readonly InAppLogger _reportSink;
    /// <summary>
    /// Shared by all instances; each constructor takes the next number so log lines from different
    /// rows can be told apart.
    /// </summary>
    private static int _debug_instanceCount;
    private readonly int _debug_instanceNumber;
    private readonly object _guiVisual;
    private readonly Brush _brushBand;
    private readonly Brush _brushMouseOver;
    private readonly Brush _brushDisabled;
    private readonly Brush _brushFocused;
    private readonly IUpgradeService.InfoSource<AppDataStore.AccountInfo> _accountSource;
    private SortedCollection<EndpointItemViewModel, ColumnKey> _sortedView;
    private readonly IUpgradeService.InfoSource<AppDataStore.LicenseGroupInfo> _groupSource;
    private readonly IObservableList<EndpointItemViewModel> _entries;
    private readonly ReadOnlyObservableCollection<EndpointItemViewModel> _entriesCollection;
    private string _onlyGroupName;
    private string _onlyAccountName;
    private readonly bool _isActualGroup;
    /// <summary>
    /// Set only when GroupInfo was read and non-null; otherwise it stays null.
    /// </summary>
    private readonly Guid? _groupID_mostlyUsefulIfActualGroup;

    internal EntryRowViewModel(EndpointAccountGroup connectionEvent, IObservableList<EndpointItemViewModel> collection, IUpgradeService upgradeService, ColumnBuilder<EntryRowViewModel, ColumnKey> owningView, InAppLogger reportSink)
    {
        _reportSink = reportSink;
        _debug_instanceNumber = _debug_instanceCount++;
        _reportSink.Log($"EntryStorage_Render #{_debug_instanceNumber}: Created instance of {connectionEvent}");

        // GroupInfo is read only when Type is non-default; if it is skipped or null, IsActualGroup
        // stays false and GroupID stays null.
        AccountAndLicenseGroup? licenseInfo = connectionEvent.Type != default ? connectionEvent.GroupInfo : null;
        if (licenseInfo != null)
        {
            _isActualGroup = true;
            _groupID_mostlyUsefulIfActualGroup = licenseInfo.LicenseGroupID;
        }
        else
            _isActualGroup = false;

        // Bind the collection to our "secret" ObservableCollection for the UI thread.
        _entries = collection;

        // AutoRefreshOnObservable re-emits an item as refreshed whenever the named property
        // changes, and Bind keeps entriesCollection in step with the list.
        _entries.Connect().AutoRefreshOnObservable(ii => ii.WhenAnyPropertyChanged(StringTable.Lookup(-274402024))).Bind(out var entriesCollection).Subscribe();

        _entriesCollection = entriesCollection;
        // Each column pairs a key with the value it sorts by; the builder's second argument
        // refreshes the view when any item property changes, so a row can move when its value
        // changes. The engine and lamp columns sort by status text, not by the status value.
        SortedView =
            owningView.ForItems<EndpointItemViewModel>()
                .AddColumn(ColumnKey.Name, row => row.EffectiveNameForSortingAndCopying)
                .AddColumn(ColumnKey.BlockDetail, row => row.BlockDetail)
                .AddColumn(ColumnKey.EngineStatus, row => row.EngineStartedLampStatus.Value.GetLampStatus().Text)
                .AddColumn(ColumnKey.LicenseStatus, row => row.LicenseStatusData.Value.BuildDescription())
                .AddColumn(ColumnKey.OSDetail, row => row.OSDetail)
                .AddColumn(ColumnKey.VersionDetail, row => row.VersionDetail)
                .AddColumn(ColumnKey.IPv4Address, row => row.IPv4Address)
                .AddColumn(ColumnKey.IPv6Address, row => row.IPv6Address)
                .AddColumn(ColumnKey.MachineName, row => row.MachineName)
                .AddColumn(ColumnKey.LampStatus, row => row.LampStatus.Value.GetLampStatus().Text)
                .Build(entriesCollection, changes => changes.AutoRefreshOnObservable(ii => ii.WhenAnyPropertyChanged()));

        // The cast through object compiles for any type but throws InvalidCastException at run
        // time if connectionEvent is not a LicensedEntity.
        var licensedEntity = (IUpgradeService.LicensedEntity)(object)connectionEvent;
        _groupSource = licensedEntity.GroupSource;
        _accountSource = licensedEntity.AccountSource;

        // Placeholder names, shown until the first combined account and group value reaches
        // ProcessEntryStatus.
        _onlyAccountName = "Waiting...";
        _onlyGroupName = string.Empty;
        // Vertical gradient from the darker colour at the bottom (0,1) to the lighter one at the
        // top (0,0); the hover brush repeats this a few shades lighter.
        _brushBand = new LinearGradientBrush(Color.FromRgb(180, 191, 203), Color.FromRgb(223, 231, 240),
            new Point(0, 1),
            new Point(0, 0));
        _brushMouseOver = new LinearGradientBrush(Color.FromRgb(189, 201, 214), Color.FromRgb(229, 237, 246),
            new Point(0, 1),
            new Point(0, 0));
        // SingleRowBrush returns _brushBand, so this must run after _brushBand is assigned, or
        // both fields would be null.
        _brushDisabled = this.SingleRowBrush;
        _brushFocused = this.SingleRowBrush;
        #region Create _guiVisual:
        // Create the ItemVisual...
        var textBlock = new TextBlock()
        {
            VerticalAlignment = VerticalAlignment.Center,
            Padding = new Thickness(18, 4, 4, 4),
            FontWeight = FontWeights.Bold,
            Foreground = Brushes.DarkSlateGray,
        };
        var span = new Span();

        // The literal run texts are replaced once the bindings resolve; bindings without a Source
        // read the DataContext, so this visual must be shown with this view model as its context.
        var aRun = new Run("Please wait... ");
        var xRun = new Run("/");
        var bRun = new Run(" ");
        span.Inlines.Add(aRun);
        span.Inlines.Add(xRun);
        span.Inlines.Add(bRun);
        textBlock.Inlines.Add(span);
        aRun.SetBinding(Run.TextProperty, new Binding(nameof(OnlyAccountName)) { Mode = BindingMode.OneWay });
        bRun.SetBinding(Run.TextProperty, new Binding(nameof(OnlyGroupName)) { Mode = BindingMode.OneWay });
        // The divider is empty while OnlyGroupName is empty, so the header shows only the account
        // name until a group name arrives.
        xRun.SetBinding(Run.TextProperty, new Binding(nameof(GroupAccountNameDivider)) { Mode = BindingMode.OneWay });

        var itemsCountCircle = new BadgeCounter()
        {
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(4, 0, 0, 0)
        };
        var stackPanel = new StackPanel()
        {
            Orientation = Orientation.Horizontal,
        };
        stackPanel.Children.Add(textBlock);
        stackPanel.Children.Add(itemsCountCircle);
        // ObserveOnDispatcher moves each count onto the dispatcher of the thread running this
        // constructor, which must own itemsCountCircle. Each count replaces the whole badge
        // collection with a single badge.
        collection.CountChanged.ObserveOnDispatcher().Subscribe(i =>
        {
            itemsCountCircle.BadgeModels = new BadgeCollection(new Badge[] {
                new Badge(BadgeStyle.ItemCountMutedNeutral, i.ToString(StringTable.Lookup(-274345634)), null, null, null, BadgeStyle2.Badge) });
        });
        _guiVisual = stackPanel;
        #endregion

        // The status subscription exists only when both sources are present; otherwise the names
        // keep their placeholders. CombineLatest waits for one value from each source, then emits
        // on every later change of either.
        var groupSource = GetGroupSource();
        if (groupSource != null)
        {
            var accountSource = GetAccountSource();
            if (accountSource != null)
            {
                ObservableEx.CombineLatest(accountSource.Infos, groupSource.Infos)
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Subscribe(ProcessEntryStatus);
            }
        }

        LoadSuccessfulCachedValues();
    }

    /// <summary>
    /// Writes the row's group identity and current names to the log; it is called at the end of
    /// construction and after each status update.
    /// </summary>
    private void LoadSuccessfulCachedValues()
    {
        _reportSink.Log($"EntryStorage_Render #{_debug_instanceNumber}: About to load last-resort cached values with GroupID: {GroupID}, IsActualGroup: {IsActualGroup}, _onlyGroupName: {OnlyGroupName}, _onlyAccountName: {OnlyAccountName}");
    }



    public object SingleRowContent => _guiVisual;

    public System.Windows.Media.Brush SingleRowBrush => _brushBand;

    public System.Windows.Media.Brush SingleRowHoverBrush => _brushMouseOver;

    public System.Windows.Media.Brush SingleRowDisabledBrush => _brushDisabled;

    public System.Windows.Media.Brush SingleRowFocusedBrush => _brushFocused;

    internal IUpgradeService.InfoSource<AppDataStore.AccountInfo> GetAccountSource() => this._accountSource;

    /// <summary>
    /// Assigned by the constructor; the setter raises no change notification.
    /// </summary>
    public SortedCollection<EndpointItemViewModel, ColumnKey> SortedView
    {
        get => _sortedView;
        set => _sortedView = value;
    }

    internal IUpgradeService.InfoSource<AppDataStore.LicenseGroupInfo> GetGroupSource() => this._groupSource;

    public IObservableList<EndpointItemViewModel> Entries => _entries;

    public ReadOnlyObservableCollection<EndpointItemViewModel> EntriesCollection => _entriesCollection;

    /// <summary>
    /// The private setter assigns silently; ProcessEntryStatus raises the notification afterwards.
    /// </summary>
    public string OnlyGroupName
    {
        get => _onlyGroupName;
        private set => _onlyGroupName = value;
    }

    public string GroupAccountNameDivider
    {
        get
        {
            if (OnlyGroupName == string.Empty)
                return string.Empty;
            else
                return "/";
        }
    }

    public string OnlyAccountName
    {
        get => _onlyAccountName;
        private set => _onlyAccountName = value;
    }

    public bool IsActualGroup => _isActualGroup;

    public Guid? GroupID => _groupID_mostlyUsefulIfActualGroup;

    /// <summary>
    /// Unlike the header runs, this always inserts " / ", even when the group name is empty.
    /// </summary>
    public string AccountAndGroupName
    {
        get { return this.OnlyAccountName + " / " + this.OnlyGroupName; }
    }

    public string MajorDetail => OnlyAccountName;

    public string OSDetail => OnlyGroupName;

    public string VersionDetail => string.Empty;

    public string IPv4Address => string.Empty;

    public string IPv6Address => string.Empty;

    public string ConnInfo => string.Empty;

    /// <summary>
    /// Never emits, so any lamp bound to it shows no status; LampVisibility is Hidden, which keeps
    /// the lamp's layout space, while the Collapsed values below take none.
    /// </summary>
    public IObservable<ILampStatus> LampStatusObservable => Observable.Never<ILampStatus>();

    public Visibility LampVisibility => Visibility.Hidden;

    public Visibility IsRelayVisibility => Visibility.Collapsed;

    public Visibility IsUdpVisibility => Visibility.Collapsed;

    public event PropertyChangedEventHandler? PropertyChanged;

    #region Methods:

    [RaisesChange]
    private void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// <para>Has to be called from an ObserveOn(Executor.UIThread) context.</para>
    /// </summary>
    /// <param name="pairObs"></param>
    private void ProcessEntryStatus((IUpgradeService.InfoValue<AppDataStore.AccountInfo> account, IUpgradeService.InfoValue<AppDataStore.LicenseGroupInfo> group) pairObs)
    {
        var account = pairObs.account;
        var group = pairObs.group;

        string onlyAccountName = account.IsUnavailable()
            ? StringTable.Lookup(-274402225) + account.GetId().ToString().Substring(0, 4) + "...)"
            : account.Value.Name + StringTable.Lookup(-274395872) + account.Value.GetEmail();
        string onlyGroupName = group.IsUnavailable()
            ? "Group (group LicenseGroupID " + group.GetId().ToString().Substring(0, 4) + "...)"
            : group.Value.Name;

        OnlyAccountName = onlyAccountName;
        OnlyGroupName = onlyGroupName;
        this.OnPropertyChanged(nameof(OnlyAccountName));
        this.OnPropertyChanged(nameof(OnlyGroupName));
        this.OnPropertyChanged(nameof(MajorDetail));
        this.OnPropertyChanged(nameof(GroupAccountNameDivider));
        this.OnPropertyChanged(nameof(OSDetail));
        this.OnPropertyChanged(nameof(AccountAndGroupName));

        LoadSuccessfulCachedValues();
    }

    #endregion Methods
}
