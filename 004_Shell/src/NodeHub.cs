using System;
using System.Collections.Immutable;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using Obvilin.Console.Common;
using Obvilin.Console.Common.Connections;

/// <summary>
/// A hub of nodes ("V-nodes").
/// </summary>
internal sealed class NodeHub
{
  /// <summary>
  /// The whole dictionary is replaced on each write. Readers can therefore use Volatile.Read
  /// without the lock and still see a complete snapshot.
  /// </summary>
  private ImmutableDictionary<Guid, VNodeTrack> vnodes = ImmutableDictionary<Guid, VNodeTrack>.Empty;
  private readonly object thisLock = new();
  private ImmutableHashSet<Guid> activeIds = ImmutableHashSet<Guid>.Empty;


  #region Construction

  private readonly EndpointConnectionManager server;
  private readonly BlipObvilinNetworkEnvironment state;
  private readonly IUpgradeService stateSketch;
  private readonly IObservable<IDiscoveredEndpoint> appNodes;
  private readonly UdpAnnouncementReceiver discovery;
  private readonly EventLoopScheduler eventLoop;
  private readonly Action<string>? consoleLog;

  /// <param name="consoleLog">Action for logging messages.</param>
  public NodeHub(
    EndpointConnectionManager server,
    BlipObvilinNetworkEnvironment state,
    IUpgradeService stateSketch,
    IObservable<IDiscoveredEndpoint> appNodes,
    Action<string>? consoleLog = null)
  {
    this.server = server;
    this.state = state;
    this.stateSketch = stateSketch;
    this.appNodes = appNodes;
    this.consoleLog = consoleLog;

    discovery = new(stateSketch);
    eventLoop = new();
  }

  private static readonly TimeSpan baseInterval = TimeSpan.FromSeconds(4.5);
  /// <summary>
  /// With the base interval of 4.5 s, this gives 6 s.
  /// </summary>
  private static readonly TimeSpan extendedInterval = GetBaseInterval() + TimeSpan.FromSeconds(1.5);

  internal static TimeSpan GetBaseInterval()
    => baseInterval;

  internal static TimeSpan GetExtendedInterval()
    => extendedInterval;

  /// <summary>Gets the specified v-node, or creates a new one.</summary>
  public VNodeTrack GetOrCreateNode(Guid id)
  {
    // This is a lock-free fast path for nodes that already exist.
    if (Volatile.Read(ref vnodes).TryGetValue(id, out var existing))
      return existing;
    lock (thisLock)
    {
      // Re-check under the lock, because another thread may have added the same id after the fast
      // path missed. This ensures one VNodeTrack per id.
      if (vnodes.TryGetValue(id, out var existing2))
        return existing2;
      var nu = new VNodeTrack(id, this);
      vnodes = vnodes.Add(id, nu);
      return nu;
    }
  }

  /// <summary>Gets the specified v-node.</summary>
  public VNodeTrack? FindNode(Guid id)
    => Volatile.Read(ref vnodes).TryGetValue(id, out var ret) ? ret : null;

  public void Start()
  {
    // Both peer streams are observed on the same event loop, so Dispatch runs serially and never
    // concurrently for two peers.
    discovery.EndpointsObservable
      .ObserveOn(eventLoop)
      .Subscribe(id => Dispatch(id));

    discovery.Start();

    appNodes
      .ObserveOn(eventLoop)
      .Subscribe(id => Dispatch(id));
  }

  internal void Log(string message)
    => consoleLog?.Invoke(message);

  private readonly Subject<VNodeGraphEvent> graphEvents = new();

  public void Dispatch(IDiscoveredEndpoint data)
  {
    var id = data.NodeID;
    GetOrCreateNode(id).UpdateByCollectedItem(data, this, stateSketch);
  }

  public EndpointConnection Resolve(IDiscoveredEndpoint peer)
    => server.GetConnection(peer, state);

  public void Persist(EndpointConnection relay)
    => server.GetConnection(relay.Endpoint, state);

  public IObservable<VNodeGraphEvent> ObserveChanges()
    => graphEvents.AsObservable();

  public void NotifyRemoved(NodeStatus status)
  {
    if (Volatile.Read(ref vnodes).TryGetValue(status.NodeID, out var vnode))
    {
      var debugMessage = $"Raised VNEvent.Remove for {vnode.NodeID}";
      Log(debugMessage);

      // Events are raised under the lock so that subscribers receive remove, unite and add events
      // in a single order.
      lock (thisLock)
      {
        graphEvents.OnNext(new VNodeRemovedEvent(vnode));
      }
    }
  }

  public void NotifyReparented(Guid parentId, Guid id)
  {
    var debugMessage = $"Raised VNEvent.Unite for {id}{Environment.NewLine}with parent {parentId}";
    Log(debugMessage);

    lock (thisLock)
    {
      graphEvents.OnNext(new VNodeUnitedEvent(parentId, id));
    }
  }

  public void RefreshNodes(ImmutableList<Guid> ids)
  {
    lock (thisLock)
    {
      // Ids with no known node are skipped.
      foreach (var id in ids)
      {
        if (vnodes.TryGetValue(id, out var vnode))
          vnode.RemoveAdmissionBad();
      }
    }
  }

  public void NotifyLinked(Guid parentId, Guid id)
  {
    var debugMessage = $"Raised VNEvent.Add for {id}{Environment.NewLine}with parent {parentId}";
    Log(debugMessage);

    lock (thisLock)
    {
      graphEvents.OnNext(new VNodeAddedEvent(parentId, id));
    }
  }

  public bool IsActive(Guid id)
  {
    Log($"{StringTable.Lookup(-274356990)}{id}");
    return Volatile.Read(ref activeIds).Contains(id);
  }

  /// <summary>
  /// Only ids new in this set are activated. Ids that drop out are not deactivated here.
  /// </summary>
  public void SetActiveIds(ImmutableHashSet<Guid> ids)
  {
    ImmutableHashSet<Guid> added;
    lock (thisLock)
    {
      var previous = activeIds;
      activeIds = ids;
      added = ids.Except(previous);
    }
    if (!added.IsEmpty)
    {
      foreach (var id in added)
        GetOrCreateNode(id).Activate();
    }
  }
}
#endregion
