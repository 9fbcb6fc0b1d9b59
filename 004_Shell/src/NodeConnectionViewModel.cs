#nullable enable
using System;
using System.ComponentModel;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Windows;

using ActiproSoftware.Windows.Extensions;

using DynamicData;

using ReactiveUI;

using Shell;
using Obvilin.BlipData.Common;
using Obvilin.BlipData.ObvilinService.Client;
using Obvilin.Service.Shared;
using Obvilin.Console.Common.Connections;
using Obvilin.Known;
using Obvilin.Backend.Client;
using Obvilin.Console.Common;
using Obvilin.Core.Common;

public sealed class NodeConnectionViewModel : Endpoint, INotifyPropertyChanged
{
    private static long UniqueCounter = 1000;
    private static InAppLogger Log = InAppLog.MakeLogger(StringTable.Lookup(-274417088));

    private static readonly WrappedLampStatus UnknownDetail = new(StatusColor.Dim, StringTable.Lookup(-274417050));
    private static readonly WrappedLampStatus AutoStartOffDetail = new(StatusColor.Yellow, StringTable.Lookup(-274417044));
    private static readonly WrappedLampStatus AutoStartOnDetail = new(StatusColor.Green, StringTable.Lookup(-274417022));
    private static readonly WrappedLampStatus NotActivatedDetail = new(StatusColor.Dim, StringTable.Lookup(-274417012));
    private static readonly WrappedLampStatus CommunityDetail = new(StatusColor.Dim, StringTable.Lookup(-274356385));
    /// <summary>
    /// Shares its text with NotActivatedDetail but is a separate instance, used when a status
    /// exists and the node is not activated.
    /// </summary>
    private static readonly WrappedLampStatus UnrenderedLicenseDetail = new(StatusColor.Dim, StringTable.Lookup(-274417012));
    private static readonly WrappedLampStatus EnterpriseDetail = new(StatusColor.Green, StringTable.Lookup(-274416985));
    private static readonly WrappedLampStatus TrialExpiredDetail = new(StatusColor.Red, StringTable.Lookup(-274416944));
    private static Obvilin.BlipData.Common.LicenseStatus BlankLicenseStatus = Obvilin.BlipData.Common.LicenseStatus.CreateBlankSlate();
    private static readonly BadgeCollection ProviderBadges = new BadgeCollection(new[]
    {
        new Badge(BadgeStyle.RedVibrant, StringTable.Lookup(-274424556), StringTable.Lookup(-274424570), null, null, BadgeStyle2.Badge)
    });
    /// <summary>
    /// -1 marks the unactivated state so it can be told apart from a real count of zero.
    /// </summary>
    private static readonly LabeledValue<int> InactiveBlockDetail = new LabeledValue<int>(StringTable.Lookup(-274387617), -1);
    private static readonly LabeledValue<int> ZeroBlockDetail = new LabeledValue<int>(StringTable.Lookup(-274387617), 0);
    private static readonly LabeledValue<int> SingleBlockDetail = new LabeledValue<int>(StringTable.Lookup(-274387665), 1);

    private readonly VNodeTrack EndpointView;
    private Guid nodeId;
    private readonly long hashCodeForDebug;
    private readonly ICurrentValue<IServiceConfigurationConnection?> knownConnection;
    private readonly ICurrentValue<AvailableObvilinService?> connectionSource;
    private readonly SerialCurrentValue<ILampStatus> engineStartedLampStatus;
    private readonly IObservable<ILampStatus> engineStartedLampStatusObservable;
    private readonly SerialCurrentValue<LicenseStatus> licenseStatusData;
    private readonly IObservable<LicenseStatus> licenseStatusDataObservable;
    private readonly SerialCurrentValue<BadgeCollection> engineStartedBadges;
    private readonly IObservable<BadgeCollection> engineStartedBadgesObservable;
    private readonly SerialCurrentValue<ILampStatus> lampStatus;
    private readonly IObservable<ILampStatus> lampStatusObservable;
    private VNodeTrack.ConnectionReport? currentReport;
    private LicenseInfo? currentLicense;
    private LicenseInfo? previousLicense;
    private VNodeTrack.AddressSet addresses;

    internal NodeConnectionViewModel(VNodeTrack endpointView, IUpgradeService upgradeService)
    {
        EndpointView = endpointView;
        // A per-instance number used only to tell view models apart in the log. The static counter
        // is not synchronized.
        hashCodeForDebug = UniqueCounter++;
        nodeId = endpointView.NodeID;

        knownConnection = endpointView.GetConnectionReport()
            .ToCurrentValue(x => x?.GetKnownConnection(), null);
        connectionSource = endpointView.GetConnectionReport()
            .ToCurrentValue(x => x?.GetConnectionModel(), null);

        // Each lamp starts with a neutral or offline value, so bindings have something to show
        // before any connection arrives.
        engineStartedLampStatus = new SerialCurrentValue<ILampStatus>((ILampStatus)UnknownDetail, (Lifetime?)null);
        engineStartedLampStatusObservable = engineStartedLampStatus.CurrentValue;

        // The license display starts as community until a connection supplies a status.
        licenseStatusData = new SerialCurrentValue<LicenseStatus>(new LicenseStatus((ILampStatus)CommunityDetail, null, null), (Lifetime?)null);
        licenseStatusData.Probe
            .OnItem(x => Log.Log($"{StringTable.Lookup(-274362206)}{hashCodeForDebug}{StringTable.Lookup(-274345712)}{nodeId}{StringTable.Lookup(-274417523)}{x.Item1.DumpObjectToString()}{StringTable.Lookup(-274417452)}{x.Item2}"))
            .OnBeforeSucceed(x => Log.Log($"{StringTable.Lookup(-274362206)}{hashCodeForDebug}{StringTable.Lookup(-274345712)}{nodeId}{StringTable.Lookup(-274417470)}{x.Item1}{StringTable.Lookup(-274417452)}{x.Item2}"))
            .OnSucceedSubscription(x => Log.Log($"{StringTable.Lookup(-274362206)}{hashCodeForDebug}{StringTable.Lookup(-274345712)}{nodeId}{StringTable.Lookup(-274416875)}{x.Item1}{StringTable.Lookup(-274417452)}{x.Item2}{StringTable.Lookup(-274416812)}{x.Item3}"))
            .OnSucceedDispose(x => Log.Log($"{StringTable.Lookup(-274362206)}{hashCodeForDebug}{StringTable.Lookup(-274345712)}{nodeId}{StringTable.Lookup(-274416827)}{x.Item1}{StringTable.Lookup(-274417452)}{x.Item2}{StringTable.Lookup(-274416812)}{x.Item3}"));
        licenseStatusDataObservable = licenseStatusData.CurrentValue;

        var offlineLamp = LampStatusConstruction.Status(StatusColor.Dim, StringTable.Lookup(-274356385));
        lampStatus = new SerialCurrentValue<ILampStatus>(offlineLamp, (Lifetime?)null);
        lampStatusObservable = lampStatus.CurrentValue;

        // Placeholder text that is replaced on the first refresh.
        ConnInfo = StringTable.Lookup(-274358661);

        engineStartedBadges = new SerialCurrentValue<BadgeCollection>(BadgeCollection.Empty(), (Lifetime?)null);
        engineStartedBadgesObservable = engineStartedBadges.CurrentValue;

        ConnectionSource
            .Subscribe(connection =>
            {
                // A null connection means disconnected. Both lamps are reset. The license display
                // keeps its last assigned source.
                if (connection != null)
                {
                    lampStatus.Succeed(connection.ReadableConnectionStatus);
                    Log.Log($"{StringTable.Lookup(-274362206)}{hashCodeForDebug}{StringTable.Lookup(-274385254)}{nodeId}{StringTable.Lookup(-274416642)}{connection.DataModel.LastChanged}{StringTable.Lookup(-274416663)}");

                    // Assigning a new source on each connection change swaps out the previous
                    // connection's stream, so only the current connection drives the lamp.
                    engineStartedLampStatus.Succeed(connection.EngineStarted
                        .CombineLatest<bool?, bool>(connection.IsConfigured)
                        .Select(x => GetLampState(x.Item1, x.Item2, nodeId, hashCodeForDebug))
                        .DistinctUntilChanged());

                    // The refresh stream is combined in only so a hub refresh re-evaluates the
                    // detail, which matters because the trial countdown depends on the current
                    // time. Its value is ignored.
                    licenseStatusData.Succeed(connection.LicenseStatus
                        .CombineLatest<Obvilin.BlipData.Common.LicenseStatus?, Unit, bool>(Shell.App.Current().GetRefreshStream(), connection.IsConfigured)
                        .Select(x => GetLicenseDetail(x.Item1, x.Item3))
                        .DistinctUntilChanged()
                        .Do(result => Log.Log($"{StringTable.Lookup(-274362206)}{hashCodeForDebug}{StringTable.Lookup(-274345712)}{nodeId}{StringTable.Lookup(-274416764)}{result.DumpObjectToString()}")));
                    return;
                }

                Log.Log($"{StringTable.Lookup(-274362206)}{hashCodeForDebug}{StringTable.Lookup(-274417103)}");
                lampStatus.Succeed(offlineLamp);
                engineStartedLampStatus.Succeed((ILampStatus)UnknownDetail);
            });

        // Each Switch drops the previous connection's root and cache, so counts from an old
        // connection cannot leak in after a reconnect.
        ConnectionSource.AsObservable()
            .Where(connection => connection != null)
            .Select(connection => (IObservable<Root?>)connection!.DataModel)
            .Switch()
            .Select(root => ((IConnectableCache<ContinuousBlockInfo, string>)root.Status.ContinuousBlocks.ContinuousBlocks.ObservableCache).CountChanged)
            .Switch()
            .CombineLatest<int, bool>(ConnectionSource.AsObservable()
                .Where(connection => connection != null)
                .Select(connection => (IObservable<bool>)connection!.IsConfigured)
                .Switch())
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(x =>
            {
                var count = x.Item1;
                // Zero and one use fixed labels. Any other count builds a label that includes the
                // number.
                if (!x.Item2)
                    BlockDetail = InactiveBlockDetail;
                else if (count == 1)
                    BlockDetail = SingleBlockDetail;
                else if (count == 0)
                    BlockDetail = ZeroBlockDetail;
                else
                    BlockDetail = new LabeledValue<int>($"{count}{StringTable.Lookup(-274387651)}", count);

                RaisePropertyChanged(StringTable.Lookup(-274416721));
            });

        // Same switching as the block count. The badge is shown only when the node is activated
        // and reports the specific provider name.
        ConnectionSource.AsObservable()
            .Where(connection => connection != null)
            .Select(connection => (IObservable<Root?>)connection!.DataModel)
            .Switch()
            .Select(root => (IObservable<string>)root.Basic.Operations.ActiveBlockingProvider)
            .Switch()
            .CombineLatest<string, bool>(ConnectionSource.AsObservable()
                .Where(connection => connection != null)
                .Select(connection => (IObservable<bool>)connection!.IsConfigured)
                .Switch())
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(x =>
            {
                var provider = x.Item1;
                if (!x.Item2)
                    engineStartedBadges.Succeed(BadgeCollection.Empty());
                else if (provider == StringTable.Lookup(-274431234))
                    engineStartedBadges.Succeed(ProviderBadges);
                else
                    engineStartedBadges.Succeed(BadgeCollection.Empty());

                RaisePropertyChanged(StringTable.Lookup(-274416675));
            });

        // Prepend forces one refresh at construction, so ConnInfo and addresses are filled before
        // the first update signal.
        endpointView.GetUpdateSignal()
            .Prepend(Unit.Default)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ => RefreshConnection(upgradeService));
    }

    public bool KnownToBeLoopbackOrInSetupPhase => EndpointView.IsSetupPhase();

    public ICurrentValue<IServiceConfigurationConnection?> KnownConnection => knownConnection;

    internal ICurrentValue<AvailableObvilinService?> ConnectionSource => connectionSource;

    internal AvailableObvilinService? GetCurrentConnection() => ConnectionSource.Value;

    public Guid NodeID => nodeId;

    public bool IsOnlyKnown => false;

    /// <summary>
    /// Activation takes priority over the auto-start flag. A null flag means the value is not yet
    /// known.
    /// </summary>
    private static ILampStatus GetLampState(bool? autoStart, bool activated, Guid endpointRef, long viewRef)
    {
        var result = !activated
            ? NotActivatedDetail
            : autoStart switch
            {
                null => UnknownDetail,
                true => AutoStartOnDetail,
                false => AutoStartOffDetail
            };

        Log.Log($"{StringTable.Lookup(-274416955)}{endpointRef}{StringTable.Lookup(-274416923)}{autoStart}{StringTable.Lookup(-274418413)}{viewRef}{StringTable.Lookup(-274418402)}{activated}{StringTable.Lookup(-274418383)}{result.GetLampStatus()}");
        return (ILampStatus)result;
    }

    /// <summary>
    /// Order matters: a null or blank status is treated as community before activation is checked,
    /// so an unactivated node with no license data still reads as community.
    /// </summary>
    private static LicenseStatus GetLicenseDetail(Obvilin.BlipData.Common.LicenseStatus? status, bool fractioned)
    {
        if (status == null)
            return new((ILampStatus)CommunityDetail, null, null);

        // A blank-slate status, compared by Equals, means no license data has arrived yet.
        if (status.Equals(BlankLicenseStatus))
            return new((ILampStatus)CommunityDetail, null, null);

        // Without activation the license lamp stays neutral, even if the status claims a license.
        if (!fractioned)
            return new((ILampStatus)UnrenderedLicenseDetail, null, null);

        if (status.IsLicensed.GetValueOrDefault())
            return new((ILampStatus)EnterpriseDetail, null, null);

        // Trial window is a fixed 30 days ending at TrialExpiry, so start = expiry - 30 days.
        // Example: expiry 9 days from now gives past = 21 days, fraction = 0.7, remainingFraction
        // = 0.3, and 9 days remaining.
        if (status.IsTrial.GetValueOrDefault())
        {
            // fraction = past / total = 1 - remaining
            if (status.TrialExpiry is { } exp)
            {
                var total = TimeSpan.FromDays(30);
                var past = DateTime.UtcNow - (exp - total);
                var fraction = (double)past.Ticks / total.Ticks;
                var remainingFraction = 1 - fraction;

                // Once the 30 days have passed, remaining is clamped to 0 so an expired trial
                // falls through to the expired bar instead of showing a negative value.
                if (fraction >= 1)
                    remainingFraction = 0;

                // An expiry more than 30 days ahead gives a negative past and a remainingFraction
                // above 1, which fails this range check and also shows the expired bar.
                if (remainingFraction is > 0 and <= 1)
                {
                    var remaining = total - past;
                    // Days are rounded, not truncated, so 0.6 days left shows as 1 day and 0.4
                    // days shows as 0.
                    var days = (int)Math.Round(remaining.TotalDays);
                    var dayLandmark = days switch
                    {
                        1 => StringTable.Lookup(-274418371),
                        0 => StringTable.Lookup(-274418344),
                        _ => $"{StringTable.Lookup(-274410292)}{days}{StringTable.Lookup(-274410268)}"
                    };

                    return new(null, new(dayLandmark, remainingFraction, false), null);
                }

                // An expired trial still yields a progress entry, with fraction 0 and the flag
                // set, rather than a lamp.
                return new(null, new(StringTable.Lookup(-274409700), 0, true), null);
            }
        }

        // Reached when the status is neither licensed nor trial, or is a trial without an expiry
        // date; both show the expired-trial lamp.
        return new((ILampStatus)TrialExpiredDetail, null, null);
    }

    /// <summary>
    /// Stays null until both the block count and the activation flag have produced a value.
    /// </summary>
    public LabeledValue<int> BlockDetail { get; private set; }

    public ICurrentValue<BadgeCollection> EngineStartedBadgeModels => engineStartedBadges.CurrentValue;
    public IObservable<BadgeCollection> EngineStartedBadgeModelsObservable => engineStartedBadgesObservable;

    public ICurrentValue<LicenseStatus> LicenseStatusData => licenseStatusData.CurrentValue;
    public IObservable<LicenseStatus> LicenseStatusDataObservable => licenseStatusDataObservable;

    public string? EndpointTypeForSort => currentReport?.GetPeer().EndpointType.ToString();
    public Visibility IsRelayVisibility => currentReport?.GetPeer().EndpointType == DiscoveredEndpointType.RelayTunnel ? Visibility.Visible : Visibility.Collapsed;
    public Visibility IsUdpVisibility => currentReport?.GetPeer().EndpointType == DiscoveredEndpointType.Udp ? Visibility.Visible : Visibility.Collapsed;

    public IObservable<ILampStatus> LampStatusObservable => lampStatusObservable;
    public ICurrentValue<ILampStatus> LampStatus => lampStatus.CurrentValue;

    public IObservable<ILampStatus> EngineStartedLampStatusObservable => engineStartedLampStatusObservable;
    public ICurrentValue<ILampStatus> EngineStartedLampStatus => engineStartedLampStatus.CurrentValue;

    public LicenseInfo? CurrentAccountAndLicenseGroup => currentLicense;

    public string ConnInfo { get; private set; }

    internal EndpointAccountGroup GetEndpointAccountGroup() => GetEndpointAccountGroupSource().Value;

    internal ICurrentValue<EndpointAccountGroup> GetEndpointAccountGroupSource() => EndpointView.CurrentEndpointAccountGroup();

    public NullableLicenseGroupID LicenseGroupIDGroupKey => EndpointView.LicenseGroupIDGroupKey();

    EndpointAccountGroup Endpoint.CurrentEndpointAccountGroup => GetEndpointAccountGroup();

    public string DebugIdentity => $"{StringTable.Lookup(-274418314)}{hashCodeForDebug}{StringTable.Lookup(-274418335)}{NodeID}{StringTable.Lookup(-274345712)}{ToString()}{StringTable.Lookup(-274370737)}";

    /// <summary>
    /// This can run off the UI thread, so property-change notifications are marshalled to the main
    /// thread scheduler.
    /// </summary>
    internal void RefreshConnection(IUpgradeService upgradeService)
    {
        currentReport = EndpointView.GetConnectionReport().Value;
        if (currentReport is { } report)
        {
            // The license is kept only when a report exists. Without a report, the previous
            // license is left unchanged.
            previousLicense = currentLicense;
            var relayLabel = StringTable.Lookup(-274418288);
            // A peer with a UUID is shown as relayed, ahead of the local check.
            ConnInfo = report.GetPeer().TunnelID.HasValue
                ? relayLabel
                : report.GetPeer().LooksLikeLoopback
                    ? StringTable.Lookup(-274418299)
                    : StringTable.Lookup(-274360341);
        }
        else
        {
            ConnInfo = StringTable.Lookup(-274387605);
        }

        // Addresses are refreshed even when there is no report. The IP properties then fall back
        // to these addresses.
        addresses = EndpointView.GetAddresses();
        Scheduler.Schedule<NodeConnectionViewModel>(RxApp.MainThreadScheduler, this, (viewModel, _) =>
        {
            viewModel.RaisePropertyChanged(StringTable.Lookup(-274417518));
            viewModel.RaisePropertyChanged(StringTable.Lookup(-274424136));
        });
    }

    #region EnvDataInfo

    public string MachineName => EndpointView.GetMachineName();

    public string GetOperatingSystemName()
    {
        var osType = EndpointView.GetOSType();
        if (osType == ObvilinPlatformType.Windows)
        {
            var isWindows11 = EndpointView.GetOSShortName() == StringTable.Lookup(-274367080);
            return WindowsVersionDetector.ResolveReleaseName(EndpointView.GetOSDescription(), isWindows11);
        }
        return osType.ToString();
    }

    public string GetArchitectureName()
    {
        var architecture = EndpointView.GetArchitecture();
        return architecture switch
        {
            ObvilinPlatformArchitecture.X64 => StringTable.Lookup(-274418250),
            ObvilinPlatformArchitecture.X86 => StringTable.Lookup(-274418268),
            ObvilinPlatformArchitecture.Arm => StringTable.Lookup(-274418214),
            ObvilinPlatformArchitecture.Arm64 => StringTable.Lookup(-274418232),
            _ => architecture.ToString()
        };
    }

    /// <summary>
    /// Falls back to the machine name, then to an empty string, so bindings never receive null.
    /// </summary>
    public string MajorDetail => (EndpointView.InContextVersion ?? EndpointView.GetMachineName()) ?? string.Empty;
    public string OSDetail => GetOperatingSystemName() + StringTable.Lookup(-274345712) + GetArchitectureName();
    public string VersionDetail => EndpointView.GetVersion();
    public Visibility LampVisibility => Visibility.Visible;

    /// <summary>
    /// Relayed peers show the relay label instead of an address. Without a report, the stored
    /// addresses are used.
    /// </summary>
    public string? IPv4Address => currentReport?.GetPeer().EndpointType == DiscoveredEndpointType.RelayTunnel
        ? StringTable.Lookup(-274418288)
        : addresses.IPv4?.Address.ToString();

    public string? IPv6Address => currentReport?.GetPeer().EndpointType == DiscoveredEndpointType.RelayTunnel
        ? StringTable.Lookup(-274418288)
        : addresses.IPv6?.Address.ToString();

    #endregion

    /// <summary>
    /// Prefers the IP endpoint. If there is none, it uses the first group of the peer UUID.
    /// </summary>
    public override string ToString()
    {
        var peer = currentReport?.GetPeer();
        if (peer != null)
        {
            var endPoint = peer.IPEndPoint;
            if (endPoint != null)
                return $"{endPoint.Address}{StringTable.Lookup(-274345712)}{nodeId}";

            if (peer.TunnelID is { } uuid)
                return $"{StringTable.Lookup(-274418178)}{uuid.ToString().Split('-')[0]}{StringTable.Lookup(-274418200)}{nodeId}";
        }
        return StringTable.Lookup(-274386029);
    }

    #region Interface: INotifyPropertyChanged

    public event PropertyChangedEventHandler? PropertyChanged;

    [RaisesChange]
    protected void RaisePropertyChanged(string? propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        ChangeStream<NodeConnectionViewModel>.Get().Publish(this, propertyName);
    }

    #endregion
}
