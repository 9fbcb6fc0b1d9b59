using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Obvilin.Backend.Client;
using Obvilin.Core.Common;
using Obvilin.RelayCommunicationCommon;
using Obvilin.RelayNodeCommon;
using static Obvilin.Core.Common.ObjectDumper;

namespace Obvilin.RelayNode.NodeClientCommon {
	internal class RelayFlockManager<TNodeIdentity, TNodeIdentityCertificates>
		where TNodeIdentity : INodeIdentity<TNodeIdentityCertificates>
		where TNodeIdentityCertificates : class, INodeIdentityCertificates {

		private readonly Dictionary<Guid, RelayCommunication<TNodeIdentity, TNodeIdentityCertificates>> _existingCommunications = new();
		private readonly TNodeIdentity _nodeIdentity;
		private readonly IRelayTokenProvider _relayTokenProvider;
		private readonly IObvilinDirectoryService<TNodeIdentity, TNodeIdentityCertificates> _directoryService;
		private readonly IRelayCoordinatorDelegate _relayCoordinatorDelegate;
		private readonly INodeKeyContext<TNodeIdentity, TNodeIdentityCertificates> _nodeKeyContext;
		private readonly ILogger _logger;
		private readonly CancellationToken _cancellationToken;

		private ReconnectToPrimaryServerCoordinator? _currentReconnectToPrimaryServerCoordinator = null;

		private readonly object _lock = new object();

		private SavedServerList _savedServerList = new SavedServerList(
			KnownServers: ImmutableDictionary<Guid, DirectoryNodeGetCurrentRelayServerInfoSignedDataReplyRelayServerModel>.Empty,
			RecommendedOrder: ImmutableList<Guid>.Empty,
			ExpirationUTC: DateTime.UtcNow.Date.AddDays(-1));
		private Mode _mode;

#if DEBUG
		[DebugLogToggle]
		const bool _debugLog = false;
#pragma warning disable CS0162
#pragma warning disable CS0164
#endif

		private ImmutableDictionary<Guid, DateTime> _serversConsideredUnavailableUntil = ImmutableDictionary<Guid, DateTime>.Empty;

		public RelayFlockManager(
			TNodeIdentity nodeIdentity,
			IRelayTokenProvider relayTokenProvider,
			IObvilinDirectoryService<TNodeIdentity, TNodeIdentityCertificates> directoryService,
			IRelayCoordinatorDelegate relayCoordinatorDelegate,
			INodeKeyContext<TNodeIdentity, TNodeIdentityCertificates> nodeKeyContext,
			ILogger logger,
			CancellationToken cancellationToken
		) {
			_nodeIdentity = nodeIdentity;
			_relayTokenProvider = relayTokenProvider;
			_directoryService = directoryService;
			_relayCoordinatorDelegate = relayCoordinatorDelegate;
			_nodeKeyContext = nodeKeyContext;
			_logger = logger;
			_cancellationToken = cancellationToken;

			this._mode = _nodeIdentity.RelayNodeType == RelayNodeType.Console ? Mode.MeetPresence : Mode.ConnectToOne;
		}

		public TNodeIdentity Identity => _nodeIdentity;

		public async Task DiscoverBestServersAndConnectToBest(Guid? accountID) {
			_logger.LogInformation("relayflock## DiscoverBestServersAndConnectToBest, account ID = {id}", accountID);
			
			var list = _savedServerList;
			if(list != null && !list.RecommendedOrder.IsEmpty && list.ExpirationUTC > DateTime.UtcNow) {
				_logger.LogInformation("relayflock## use saved list (populated and not expired or invalidated yet)");
			} else {
				await DiscoverBestServers(accountID);
			}

			SavedServerList savedServerList;
			ReconnectToPrimaryServerCoordinator coordinator;
			lock(_lock) {
				savedServerList = _savedServerList;
				_currentReconnectToPrimaryServerCoordinator?.Abandon();
				_currentReconnectToPrimaryServerCoordinator = new ReconnectToPrimaryServerCoordinator(
					listToUse: savedServerList,
					connectToRelayServer: ConnectToPotentialPrimaryServer,
					logger: _logger);
				_currentReconnectToPrimaryServerCoordinator.MarkRelayServersUnavailableUntil(_serversConsideredUnavailableUntil);
				coordinator = _currentReconnectToPrimaryServerCoordinator;
			}

			foreach(var _ in Enumerable.Range(0, savedServerList.RecommendedOrder.Count)) {
				var (acceptedServerID, stopOut) = await coordinator.TryConnectToNextServerInList();
				if(acceptedServerID is not null) {
					lock(_lock) {
						_currentReconnectToPrimaryServerCoordinator = null;
					}
					return;
				} else {
					stopOut();
				}
			}
		}


		private enum ConnectToPrimaryServerOutcome { Failure, Success }

		private async Task<(ConnectToPrimaryServerOutcome, Action)>
		ConnectToPotentialPrimaryServer(
			Guid relayServerID,
			SavedServerList savedServerList
		) {
			var stopOut = () => { };

			if(savedServerList.KnownServers.TryGetValue(relayServerID, out var server)) {
				_logger.LogInformation("relayflock## connect to potential primary server {id} {server}", relayServerID, server);

				if(_existingCommunications.TryGetValue(relayServerID, out var existingCommunication)
					&& existingCommunication.IsConnectedReceivedHelloAndNotGoingAway)
				{
					_logger.LogInformation("relayflock## connection already exists and is not doomed; adopt and claim credit");
					existingCommunication.ConnectedAsPrimaryServer = true;
					return (ConnectToPrimaryServerOutcome.Success, stopOut: () => { });
				}

				_logger.LogInformation("relayflock## establish communication...");

				var communication = EstablishCommunication(server.HostName, relayServerID, toMeetPresence: false, asPrimaryServer: true);
				stopOut = () => {
					communication.Abandon();
				};

				foreach(var interval in new TimeSpan[] {
					TimeSpan.FromMilliseconds(20),
					TimeSpan.FromMilliseconds(130),
					TimeSpan.FromMilliseconds(130),
					TimeSpan.FromMilliseconds(130),
					TimeSpan.FromMilliseconds(130),
					TimeSpan.FromMilliseconds(280),
					TimeSpan.FromMilliseconds(280),
					TimeSpan.FromMilliseconds(280),
					TimeSpan.FromSeconds(1),
					TimeSpan.FromSeconds(1),
					TimeSpan.FromSeconds(3)
				}) {
					_logger.LogInformation("relayflock## wait for {ts}", interval);
					await Task.Delay(interval);

					if(communication.IsConnectedReceivedHelloAndNotGoingAway) {
						_logger.LogInformation("relayflock## success!");
						return (ConnectToPrimaryServerOutcome.Success, stopOut: () => { });
					} else if(communication.ServerIsGoingAway) {
						_logger.LogInformation("relayflock## server is going away, dropped at {drop}; bail early", communication.WhenWasRelayGoingAway);
						break;
					}
				}
			}

			_logger.LogInformation("relayflock## failure");
			return (ConnectToPrimaryServerOutcome.Failure, stopOut);
		}

		private class ReconnectToPrimaryServerCoordinator {
			private readonly SavedServerList _listToUse;
			private ImmutableDictionary<Guid, DateTime> _assumeRelayServerUnavailableUntil = ImmutableDictionary<Guid, DateTime>.Empty;
			private readonly Func<Guid, SavedServerList, Task<(ConnectToPrimaryServerOutcome, Action)>> _connectToRelayServer;
			private readonly ILogger _logger;

			private int _indexCursor;
			private int _skippedServers;
			private readonly object _lock = new object();

			readonly string _coordinatorID = Guid.NewGuid().ToString().Split('-')[0];

			public ReconnectToPrimaryServerCoordinator(
				SavedServerList listToUse,
				Func<Guid, SavedServerList, Task<(ConnectToPrimaryServerOutcome, Action)>> connectToRelayServer,
				ILogger logger
			) {
				this._listToUse = listToUse;
				this._connectToRelayServer = connectToRelayServer;
				this._logger = logger;

				logger.LogInformation("reconnectprimary## <{c}> servers: {servers}",
					_coordinatorID,
					string.Join(", ", listToUse.RecommendedOrder.Select(id =>
						listToUse.KnownServers.TryGetValue(id, out var server) ? ObjectDumper.DumpObjectToString(server) : $"??{id}")));
			}

			public void MarkRelayServerUnavailableUntil(Guid relayServerID, DateTime until) {
				lock(_lock) {
					_assumeRelayServerUnavailableUntil = _assumeRelayServerUnavailableUntil.SetItem(relayServerID, until);
				}
			}

			public void MarkRelayServersUnavailableUntil(ImmutableDictionary<Guid, DateTime> dict) {
				lock(_lock) {
					_assumeRelayServerUnavailableUntil = _assumeRelayServerUnavailableUntil.SetItems(dict);
				}
			}

			public async Task<(Guid? connectedServerID, Action stopOut)> TryConnectToNextServerInList() {
				var now = DateTime.UtcNow;
				var stopOut = () => { };

				if(_indexCursor == _listToUse.KnownServers.Count && _skippedServers > 0) {
					await Task.Delay(TimeSpan.FromMilliseconds(320));
					this._skippedServers = 0;
					this._indexCursor = 0;
				}

				if(_indexCursor < _listToUse.KnownServers.Count) {
					var serverToTry = _listToUse.RecommendedOrder[_indexCursor];

					_logger.LogInformation("reconnectprimary## <{c}> try connect to next server {srv} at idx {idx}", _coordinatorID, serverToTry, _indexCursor);

					if(_assumeRelayServerUnavailableUntil.TryGetValue(serverToTry, out var availableAt)
						&& availableAt > now)
					{
						_skippedServers++;
						_logger.LogInformation("reconnectprimary## <{c}> skip this server until {date}", _coordinatorID, availableAt);
					} else if(_listToUse.KnownServers.TryGetValue(serverToTry, out var server)) {
						_logger.LogInformation("reconnectprimary## <{c}> server = {server}", _coordinatorID, ObjectDumper.DumpObjectToString(server));
						var (outcome, stopOutFunc) = await _connectToRelayServer(serverToTry, _listToUse);
						stopOut = stopOutFunc;
						_logger.LogInformation("reconnectprimary## <{c}> outcome = {outcome}", _coordinatorID, outcome);
						if(outcome == ConnectToPrimaryServerOutcome.Success) {
							return (connectedServerID: serverToTry, stopOut);
						}
					}

					_indexCursor++;
				}

				return (connectedServerID: null, stopOut);
			}

			public void Abandon() {
				_logger.LogInformation("reconnectprimary## <{c}> abandon this coordinator due to new attempt", _coordinatorID);
			}
		}

		private record SavedServerList(
			ImmutableDictionary<Guid, DirectoryNodeGetCurrentRelayServerInfoSignedDataReplyRelayServerModel> KnownServers,
			ImmutableList<Guid> RecommendedOrder,
			DateTime ExpirationUTC
			);

		private async Task DiscoverBestServers(Guid? accountID) {
			var _ = _nodeIdentity.RelayNodeType;

			_logger.LogInformation("relayflock## DiscoverBestServers, account ID = {id}", accountID);
			
			var discoverResult = await _directoryService.GetCurrentRelayServerInfoAsync(_nodeIdentity, accountID);

			if(discoverResult != null
				&& discoverResult.Value.Item2 is var response
				&& response != null
				&& EncryptedPayload.UnwrapWithoutVerifyingSignedData(response) is var unwrapped
				&& unwrapped != null)
			{
				_logger.LogInformation("relayflock## DiscoverBestServers response = {response}", unwrapped.DumpObjectToString());

				var inOrder = unwrapped.RelayServersInOrder;
				var exp = DateTime.UtcNow.AddDays(1);
				lock(_lock) {
					_savedServerList = new SavedServerList(
						KnownServers: inOrder.ToImmutableDictionary(m => m.RelayServerID),
						RecommendedOrder: inOrder.Select(o => o.RelayServerID).ToImmutableList(),
						ExpirationUTC: exp);
				}
			}
		}

		private async Task ConnectToBestServer() {
			var i = _savedServerList;
			var relayServerID = i.RecommendedOrder.First();
			if(i.KnownServers.TryGetValue(relayServerID, out var server)) {
				EstablishCommunication(server.HostName, relayServerID, toMeetPresence: false, asPrimaryServer: true);
			}
		}

		public RelayCommunication<TNodeIdentity, TNodeIdentityCertificates>
		EstablishCommunication(
			string serverHostname,
			Guid relayServerID,
			bool toMeetPresence,
			bool asPrimaryServer
		) {
			lock(_lock) {
				if(_existingCommunications.TryGetValue(relayServerID, out var existing)) {
					if(existing.ServerIsGoingAway) {
						_existingCommunications.Remove(relayServerID);
					} else {
						return existing;
					}
				}

				var communication = new RelayCommunication<TNodeIdentity, TNodeIdentityCertificates>(
					nodeIdentity: _nodeIdentity,
					serverHostname: serverHostname,
					relayTokenProvider: _relayTokenProvider,
					parent: this,
					toMeetPresence: toMeetPresence,
					asPrimaryServer: asPrimaryServer,
					logger: _logger,
					cancellationToken: _cancellationToken,
					relayCoordinatorDelegate : _relayCoordinatorDelegate,
					nodeKeyContext: this._nodeKeyContext);

				_relayCoordinatorDelegate.UpdateKnownRelayServerID(relayServerID, serverHostname);
				
				this._existingCommunications[relayServerID] = communication;
				
				communication.Connect(_ => { });

				return communication;
			}
		}

		public void
		ConnectToRemainingServers(
			IReadOnlyList<Guid> presenceRelayServerIDs
		) {
			var toConnect = presenceRelayServerIDs.ToHashSet();
			var presenceStr = string.Join(" ; ", presenceRelayServerIDs);

			_logger.LogInformation("relay-connect## connect to remaining servers... {srvs}",
				presenceStr);

			lock (_lock) {
				foreach(var comm in _existingCommunications.Values) {
					if(comm.RelayServerID is Guid known) {
						toConnect.Remove(known);
						comm.ConnectedToMeetPresence = true;
					}
				}
			}

			var missingStr = string.Join(" ; ", toConnect);

			_logger.LogInformation("relay-connect## connect to remaining servers... {srvs}, connect to: {ct}",
				presenceStr, missingStr);

			ConnectToMissingServers(toConnect, discover: true);
		}

		private void
		ConnectToMissingServers(
			HashSet<Guid> connectTo,
			bool discover
		) {
			var discoverDetails = new HashSet<Guid>();
			var savedList = _savedServerList;

			foreach(var id in connectTo) {
				if(savedList.KnownServers.TryGetValue(id, out var server)) {
					_logger.LogInformation("relay-connect## connect to missing relay {hostname} {relayid}", server.HostName, server.RelayServerID);
					EstablishCommunication(server.HostName, server.RelayServerID, toMeetPresence: true, asPrimaryServer: false);
				} else {
					discoverDetails.Add(id);
				}
			}

			if(discoverDetails.Any() && discover) {
				_ = DiscoverBestServersAndConnectTo(discoverDetails);
			}
		}

		private async Task DiscoverBestServersAndConnectTo(HashSet<Guid> missingDetailsFor) {
			await DiscoverBestServers(default);
			// Either it will succeed in discovering the missing server(s) and connect to them, or it won't :)
			ConnectToMissingServers(missingDetailsFor, discover: false);
		}

		public void
		ConnectToRemainingServers(
			RelayNodeMembershipUpdateMessageToNode membershipUpdate
		) {
			if(this._mode == Mode.MeetPresence) {
				var presenceServerIDs = new List<Guid>();

				foreach(var change in membershipUpdate.MembershipChanges) {
					if(change.Appeared) {
						presenceServerIDs.Add(change.RelayServerID);
					}
				}

				this.ConnectToRemainingServers(presenceServerIDs);
			}
		}

		public void RequestPing() {
			lock (_lock) {
				foreach(var communication in this._existingCommunications.Values) {
					communication.IssuePingIfHasConnection();
				}
			}
		}

		private enum Mode { ConnectToOne, MeetPresence }

#pragma warning disable CS0162
#pragma warning restore CS0164

		public void RelayCommunicationGoingAway(RelayCommunication<TNodeIdentity, TNodeIdentityCertificates> relayCommunication) {
			relayCommunication.Abandon();

			this._logger.LogInformation("relayflock## communication going away with relay server {id}",
				relayCommunication.RelayServerID?.ToString() ?? "?????");
			
			if(relayCommunication.ConnectedAsPrimaryServer) {
				if(relayCommunication.RelayServerID is Guid relayServerID) {
					var accountID = _nodeIdentity.GetAccountID();

					this._logger.LogInformation("relayflock## this is the primary server! consider this unavailable, then discover best servers and reconnect again... account ID = {acctID}", accountID);

					lock(_lock) {
						var now = DateTime.UtcNow;
						var dict = _serversConsideredUnavailableUntil.ToBuilder();
						dict.RemoveRange(
							keys: dict.Where(kvp => kvp.Value <= now).Select(kvp => kvp.Key).ToArray());
						var until = now + TimeSpan.FromSeconds(24);
						dict[relayServerID] = until;
						_serversConsideredUnavailableUntil = dict.ToImmutable();

						_currentReconnectToPrimaryServerCoordinator?.MarkRelayServerUnavailableUntil(relayServerID, until);
					}

					_ = this.DiscoverBestServersAndConnectToBest(accountID).ContinueWith(
						t => _logger.LogError(t.Exception, "relayflock## discover best servers and reconnect failed"),
						TaskContinuationOptions.OnlyOnFaulted);
				}
			}
		}

		public void Abandon() {
			this._logger.LogInformation("relayflock## abandon flock manager");

			lock(_lock) {
				foreach(var (key, communications) in this._existingCommunications) {
					this._logger.LogInformation("relayflock## abandon relay communication with key {key}", key);
					communications.Abandon();
				}
			}
		}
		
		public IReadOnlyList<RelayStatus> PollStatus() {
			lock (_lock) {
				if(_existingCommunications.Count == 0) {
					return Array.Empty<RelayStatus>();
				} else {
					return _existingCommunications.Values.Select(comm => comm.RelayStatus).ToArray();
				}
			}
		}
	}
}
