using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

internal sealed class PeerDiscoveryObserver : IPeerDiscovery
{
   /// <summary>
   /// Upper bound on addresses sent to the native engine in one batch; larger lists are split.
   /// </summary>
   private const int MaxBatchSize = 32000;

   private readonly ILogger<PeerDiscoveryObserver> _log;
   private NativeBridge.Subscription _subscription;
   private CancellationToken _cancellation;

   public PeerDiscoveryObserver(ILogger<PeerDiscoveryObserver> log, AppContext context)
   {
      _log = log;
      // In the log-only blocking mode the native engine is not initialized, but callbacks are
      // still registered with an empty line handler.
      bool blocking = GitContext.Current().GetBlockingMode() == BlockingSpecialMode.LogBlockingProviderBlocks;
      NativeBridge.RegisterCallbacks(line => { });
      if (blocking) { return; }
      // The log file name is formatted with today's date, so each day gets its own native log.
      NativeBridge.Initialize(log, context.GetLogFolder().Combine(string.Format(StringTable.GetPropertyName(-1584601417), DateTime.Today)).ToPathString());
   }
   async Task IPeerDiscovery.SubscribeAsync(Action<ObjectBase> callback, CancellationToken cancellation)
   {
      // Every later call checks this token, so after cancellation all sends and incoming messages
      // are ignored.
      _cancellation = cancellation;
      _subscription = NativeBridge.Subscribe(message => HandleMessage(message, callback));
      // On cancellation the subscription is dropped before the native engine shuts down, so no
      // message arrives after shutdown.
      cancellation.Register(() =>
      {
         _subscription.Unsubscribe();
         NativeBridge.Shutdown();
      });
   }
   void IPeerDiscovery.RequestRefresh()
   {
      if (_cancellation.IsCancellationRequested) { return; }
      SendRefresh();
   }
   private void SendRefresh()
   {
      NativeBridge.SendBatch(new ServerMessage[] { new RefreshRequest(false) });
   }
   void IPeerDiscovery.ReplaceAddresses(IReadOnlyList<AddressRecord> addresses)
   {
      if (_cancellation.IsCancellationRequested) { return; }
      // Replacing means a refresh request first and then an add of the full list; reversing the
      // order would clear what was just added.
      NativeBridge.SendBatch(new ServerMessage[] { new RefreshRequest(false) });
      ((IPeerDiscovery)this).AddAddresses(addresses);
   }
   public void Stop()
   {
      NativeBridge.Reset();
   }
   public bool ShouldRun() => GitContext.IsEnabled();
   public bool IsExclusive() => false;
   public string GetCategory() => StringTable.GetPropertyName(-1584601454);
   void IPeerDiscovery.AddAddresses(IReadOnlyList<AddressRecord> addresses)
   {
      if (_cancellation.IsCancellationRequested) { return; }
      // Splitting is recursive: the first 32000 go in this call and the rest is re-sent through
      // AddAddresses, so 70000 addresses become batches of 32000, 32000 and 6000.
      if (addresses.Count > MaxBatchSize)
      {
         _log.LogInformation(StringTable.GetPropertyName(-1584601485), MaxBatchSize, addresses.Count);
         AddressRecord[] first = addresses.Take(MaxBatchSize).ToArray();
         AddressRecord[] rest = addresses.Skip(MaxBatchSize).ToArray();
         _log.LogInformation(StringTable.GetPropertyName(-1584601538), rest.Length, first.Length);
         // The remainder is sent before this first chunk, so batches reach the engine in reverse
         // order.
         addresses = first;
         ((IPeerDiscovery)this).AddAddresses(rest);
      }
      _log.LogInformation(StringTable.GetPropertyName(-1584604693), addresses.Count);
      // Keyed by creation ticks; two records with the same ticks make ToDictionary throw and the
      // whole batch is lost.
      NativeBridge.SendBatch(new ServerMessage[]
      {
         new EntryMap(addresses.ToDictionary(
            record => record.GetCreatedTicks(),
            record => new PeerSummary(
               record.GetAddress().GetIpAddress().ToString(),
               record.GetAddress().GetIpAddress().AddressFamily == AddressFamily.InterNetworkV6,
               record.GetAddress().GetPrefixLength())))
      });
   }
   /// <summary>
   /// Removal is by the long ids that the engine reported, not by address.
   /// </summary>
   void IPeerDiscovery.RemoveAddresses(IReadOnlyList<long> ids)
   {
      if (_cancellation.IsCancellationRequested) { return; }
      NativeBridge.SendBatch(new ServerMessage[] { new AccountIdsMessage(ids) });
   }
   public string GetFriendlyName() => StringTable.GetPropertyName(-1584604721);
   public string GetDescription() => StringTable.GetPropertyName(-1584604754);
   private void HandleMessage(NetworkEvent message, Action<ObjectBase> callback)
   {
      if (_cancellation.IsCancellationRequested) { return; }
      if (message is PeerListUpdate update)
      {
         IReadOnlyList<ConnectionState> peers = update.Peers;
         _log.LogInformation(StringTable.GetPropertyName(-1584601400), peers.Count);
         // Peer labels must parse as IP addresses; a bad label throws out of the callback and
         // drops the whole update.
         AddressRecord[] records = peers
            .Select(peer => new AddressRecord(peer.Timestamp, new CidrBlock(IPAddress.Parse(peer.Label), peer.Code)))
            .ToArray();
         callback(new PeerListMessage(records));
         return;
      }
      if (message is BatchEvent batch)
      {
         var added = new List<AddressRecord>();
         ImmutableList<long> removed = ImmutableList<long>.Empty;
         // One batch can carry both additions and removals; other item types are skipped.
         foreach (ChannelMessage item in batch.Messages)
         {
            if (item is DataMessage data)
            {
               added.Add(new AddressRecord(data.Timestamp, new CidrBlock(IPAddress.Parse(data.Label), data.Code)));
            }
            else if (item is AccountItem2 account)
            {
               removed = removed.Add(account.AccountId);
            }
         }
         callback(new ZoneLongSet(added, removed));
         return;
      }
      // Any other message type is treated as an error rather than ignored.
      throw new ArgumentOutOfRangeException(StringTable.GetPropertyName(-1584601438));
   }
}
