using System;
using System.Net;
using System.Net.Sockets;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Obvilin.Backend.Client;
using Obvilin.Console.Common;
using Obvilin.Console.Common.Connections;
using Obvilin.Service.Shared;

/// <summary>
/// One node of the hub ("v-node"): the latest announcement heard from it, its addresses, and once
/// the node is active (shown in the endpoint list) the connection the console keeps to it.
/// </summary>
internal sealed class VNodeTrack
{
    private readonly Guid nodeID;
    private readonly NodeHub hub;
    private readonly object syncRoot = new();
    private IDiscoveredEndpoint? latest;
    private AddressSet addresses;
    private readonly MutableCurrentValue<NodeStatus?> status = new(null, Lifetime.AppLifetime);
    private readonly MutableCurrentValue<ConnectionReport?> report = new(null, Lifetime.AppLifetime);
    private readonly MutableCurrentValue<EndpointAccountGroup> accountGroup = new(new EndpointAccountGroup(EndpointAccountGroupType.Unassociated, null!), Lifetime.AppLifetime);
    private readonly Subject<Unit> updates = new();

    public VNodeTrack(Guid nodeID, NodeHub hub)
    {
        this.nodeID = nodeID;
        this.hub = hub;
    }

    public Guid NodeID => nodeID;

    /// <summary>
    /// Null until the node was first heard.
    /// </summary>
    public ICurrentValue<NodeStatus?> GetStatus() => status.CurrentValue;

    public ICurrentValue<ConnectionReport?> GetConnectionReport() => report.CurrentValue;

    public ICurrentValue<EndpointAccountGroup> CurrentEndpointAccountGroup() => accountGroup.CurrentValue;

    public IObservable<Unit> GetUpdateSignal() => updates.AsObservable();

    public AddressSet GetAddresses() => addresses;

    /// <summary>
    /// A new announcement: it is remembered with its address (one per address family), the hub
    /// hears of a node seen for the first time, and an active node gets its connection.
    /// </summary>
    public void UpdateByCollectedItem(IDiscoveredEndpoint data, NodeHub nodeHub, IUpgradeService licenseGroups)
    {
        bool isNew;
        lock (syncRoot)
        {
            isNew = latest is null;
            latest = data;
            if (data.IPEndPoint is { } endPoint)
            {
                addresses = endPoint.AddressFamily == AddressFamily.InterNetworkV6
                    ? addresses with { IPv6 = endPoint }
                    : addresses with { IPv4 = endPoint };
            }
        }

        var signedData = data.SignedData;
        accountGroup.Update(signedData.LinkedAccountID is { } accountID && signedData.LinkedLicenseGroupID is { } licenseGroupID
            ? new EndpointAccountGroup(EndpointAccountGroupType.Associated, new AccountAndLicenseGroup(accountID, licenseGroupID))
            : new EndpointAccountGroup(EndpointAccountGroupType.Unassociated, null!));
        status.Update(new NodeStatus(nodeID, data));
        if (isNew)
        {
            nodeHub.NotifyLinked(Guid.Empty, nodeID);
        }
        if (nodeHub.IsActive(nodeID))
        {
            Connect(data);
        }
        updates.OnNext(Unit.Default);
    }

    /// <summary>
    /// The node is shown now: it is connected with its latest announcement, if any was heard.
    /// </summary>
    public void Activate()
    {
        IDiscoveredEndpoint? peer;
        lock (syncRoot)
        {
            peer = latest;
        }
        if (peer is not null)
        {
            Connect(peer);
            updates.OnNext(Unit.Default);
        }
    }

    /// <summary>
    /// Drops a connection the node refused or abandoned, so the next announcement connects anew.
    /// </summary>
    public void RemoveAdmissionBad()
    {
        if (report.Value is { } current && current.GetConnection().IsRejectedOrAbandoned)
        {
            report.Update(null);
            updates.OnNext(Unit.Default);
        }
    }

    private void Connect(IDiscoveredEndpoint peer)
    {
        var connection = hub.Resolve(peer);
        if (report.Value is { } current && ReferenceEquals(current.GetConnection(), connection))
        {
            return;
        }
        report.Update(new ConnectionReport(peer, connection, new StartedConnection(connection, accountGroup.CurrentValue)));
    }

    public bool IsSetupPhase() => latest is { } peer && (peer.DiscoveredFromLoopback || peer.LooksLikeLoopback);

    public NullableLicenseGroupID LicenseGroupIDGroupKey() => new NullableLicenseGroupID(latest?.SignedData.LinkedLicenseGroupID);

    public string GetMachineName() => latest?.SignedData.MachineName!;

    /// <summary>
    /// The name the node's owner gave it, when it has one.
    /// </summary>
    public string? InContextVersion => latest?.SignedData.NodeName;

    public string GetVersion() => latest?.SignedData.ObvilinVersion!;

    public ObvilinPlatformType GetOSType() => latest?.SignedData.PlatformType ?? ObvilinPlatformType.Unknown;

    public string GetOSShortName() => latest?.SignedData.RunningPlatformVariant!;

    public string GetOSDescription() => latest?.SignedData.PlatformVersion!;

    public ObvilinPlatformArchitecture GetArchitecture() => latest?.SignedData.PlatformArchitecture ?? default;

    /// <summary>
    /// The announcement a connection was made from, and the connection.
    /// </summary>
    internal sealed class ConnectionReport
    {
        private readonly IDiscoveredEndpoint peer;
        private readonly EndpointConnection connection;
        private readonly StartedConnection started;

        public ConnectionReport(IDiscoveredEndpoint peer, EndpointConnection connection, StartedConnection started)
        {
            this.peer = peer;
            this.connection = connection;
            this.started = started;
        }

        public IDiscoveredEndpoint GetPeer() => peer;

        public EndpointConnection GetConnection() => connection;

        public IServiceConfigurationConnection GetKnownConnection() => started;

        public AvailableObvilinService GetConnectionModel() => started.AvailableObvilinService;
    }

    /// <summary>
    /// The node's latest IPv4 and IPv6 addresses.
    /// </summary>
    internal readonly record struct AddressSet(IPEndPoint? IPv4, IPEndPoint? IPv6);
}

/// <summary>
/// A node the hub heard, with the announcement it was heard by.
/// </summary>
internal readonly record struct NodeStatus(Guid NodeID, IDiscoveredEndpoint Peer);

/// <summary>
/// A change in the hub's node graph.
/// </summary>
internal abstract record VNodeGraphEvent;

internal sealed record VNodeRemovedEvent(VNodeTrack Node) : VNodeGraphEvent;

internal sealed record VNodeUnitedEvent(Guid ParentId, Guid Id) : VNodeGraphEvent;

internal sealed record VNodeAddedEvent(Guid ParentId, Guid Id) : VNodeGraphEvent;
