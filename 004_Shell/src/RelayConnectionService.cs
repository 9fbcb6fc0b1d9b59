/*
 * Exposes a relay connection as a ServiceEndpoint by forwarding its public methods to the one
 * RelayService held in relayService, and by returning stored observables through properties.
 * BindState connects a ServiceConnectionModel to that relay. It feeds most of the model's value
 * subjects from matching relay streams through tak, and sets two model members once through
 * Update. Outgoing messages of every kind pass through the relay's eoc, whether they come from the
 * typed helpers or from the generic SendMessage.
 */
using System.Collections.Immutable;
using System.Reactive.Disposables;
using Obvilin.BlipData.Common;
using Obvilin.Service.Shared;

internal sealed class RelayConnectionService : ServiceEndpoint
{
    private readonly ObservableValue<ConnectionEvent> connectionEvents;
    private readonly RelayService relayService;
    private readonly CompositeDisposable disposables;
    private readonly ObservableValue<RelayConnectedServer?> connectedServers;
    private readonly ObservableValue<IPeer2> localNodes;
    private readonly IObservable<(IReadOnlyList<BlipMetric>, DateTime)?> metrics;
    private readonly IObservable<LampStatus> readableConnectionStatus;
    private readonly IObservable<ImmutableList<string>> tags;

    public ObservableValue<ConnectionEvent> GetConnectionEvents()
    {
        return connectionEvents;
    }

    public ObservableValue<RelayConnectedServer?> ConnectedServers => connectedServers;

    /// <summary>
    /// Joins the relay's ene() result, a looked-up string and the ConnectionType of the model
    /// returned by end(). Because end() is called on each read, the name tracks whichever model the
    /// relay returns at that moment.
    /// </summary>
    public string DisplayName =>
        relayService.ene() + StringTable.Lookup(-274345712) + relayService.end().ConnectionType;

    public ObservableValue<IPeer2> LocalNodes => localNodes;

    public ServiceConnectionModel GetConnectionInfo()
    {
        return relayService.end();
    }

    public void Connect()
    {
        relayService.eob();
    }

    public void Disconnect()
    {
        relayService.eoa();
    }

    public IObservable<(IReadOnlyList<BlipMetric>, DateTime)?> Metrics => metrics;

    public void ApplyOption(string option, bool enabled)
    {
        relayService.enz(option, enabled);
    }

    /// <summary>
    /// Each Bind pairs a relay stream with the model member of the same role. The selectors are
    /// static lambdas, so they take the relay as a parameter instead of capturing this.
    /// </summary>
    public void BindState(ServiceConnectionModel state)
    {
        Bind(static service => service.ahvv, state.announcement);
        Bind(static service => service.EndpointText, state.endpointText);
        Bind(static service => service.ahvu, state.metrics);
        Bind(static service => service.ahvs, state.helloMessage);
        Bind(static service => service.ahvt, state.transportType);
        Bind(static service => service.ahvr, state.certificate);
        Bind(static service => service.enk(), state.isConnected);
        Bind(static service => service.ahvp, state.announcedEndpointText);
        Bind(static service => service.ahvq, state.health);
        Bind(static service => service.enj(), state.userRole);
        // Tags, and this extra metrics feed, come from this endpoint's own properties rather than
        // from a relay selector.
        state.metrics.tak(Metrics);
        state.tags.tak(Tags);
        // Unlike the tak calls, which take an observable, clientRoot and settings are set through
        // Update with a value read once here: the current enb() result and this endpoint itself.
        state.clientRoot.Update(relayService.enb());
        state.settings.Update(this);
        state.readableStatus.tak(relayService.ReadableConnectionStatus);
    }

    public IObservable<LampStatus> ReadableConnectionStatus => readableConnectionStatus;

    public IObservable<ImmutableList<string>> Tags => tags;

    public void SetHost(string host)
    {
        relayService.enr(host);
    }

    public void ResetRelay()
    {
        relayService.enu();
    }

    public void SelectRelay(string relay)
    {
        relayService.env(relay);
    }

    public void SendMaxMindSettings(BlipChangeMaxMindSettingsMessageToService message)
    {
        relayService.eoc(message);
    }

    /// <summary>
    /// Builds a fresh RTT request with its constructor flag set to false and sends it through the
    /// same eoc path as SendMessage.
    /// </summary>
    public void MeasureRelayRtt()
    {
        relayService.eoc(new BlipMeasureRelayRTTMessageToService(false));
    }

    /// <summary>
    /// The generic constraint lets any BlipMessageToService subtype reach eoc without a cast at the
    /// call site.
    /// </summary>
    public void SendMessage<TBlip>(TBlip message) where TBlip : BlipMessageToService
    {
        relayService.eoc(message);
    }

    /// <summary>
    /// Applies the selector to the wrapped relay and hands the resulting observable to target
    /// through tak. This keeps every binding in BindState down to a member accessor and a target.
    /// </summary>
    private void Bind<T>(Func<RelayService, IObservable<T>> selector, ValueSubject<T> target)
    {
        target.tak(selector(relayService));
    }
}
