using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;
using MessagePack;
using Microsoft.Extensions.Logging;
using Obvilin.Backend.Client;
using Obvilin.Core.WebSocketHandling;
using Obvilin.RelayCommunicationCommon;
using Obvilin.RelayNodeCommon;

namespace Obvilin.RelayNode.NodeClientCommon
{
	/// <summary>
	/// The link of one node to one relay server: a reconnecting WebSocket that answers the relay's
	/// hello with a signed relay token, keeps the tunnels that the relay starts, and hands account,
	/// ticket and membership news on to the coordinator delegate and the flock manager.
	/// </summary>
	internal class RelayCommunication<TNodeIdentity, TNodeIdentityCertificates>
		where TNodeIdentity : INodeIdentity<TNodeIdentityCertificates>
		where TNodeIdentityCertificates : class, INodeIdentityCertificates
	{
		public const string RelayNodePath = "/relay/node";
		private const int MaxAllowedSizePerMessages = 20512000;

		private readonly TNodeIdentity _nodeIdentity;
		private readonly string _serverHostname;
		private readonly IRelayTokenProvider _relayTokenProvider;
		private readonly RelayFlockManager<TNodeIdentity, TNodeIdentityCertificates> _parent;
		private readonly ILogger _logger;
		private readonly IRelayCoordinatorDelegate _relayCoordinatorDelegate;
		private readonly INodeKeyContext<TNodeIdentity, TNodeIdentityCertificates> _nodeKeyContext;
		private readonly CancellationTokenSource _cancellationTokenSource;
		private readonly Dictionary<Guid, OngoingRelayTunnel<TNodeIdentity, TNodeIdentityCertificates>> _tunnels = new();
		private readonly Dictionary<Guid, Guid> _verifiedTunnelPerNodeID = new();
		private readonly object _lock = new object();

		private WebSocketDispatcher _webSocketDispatcher;
		private IDisposable _reauthenticateSubscription;
		private bool _authenticated;
		private bool _abandoned;

		public RelayCommunication(
			TNodeIdentity nodeIdentity,
			string serverHostname,
			IRelayTokenProvider relayTokenProvider,
			RelayFlockManager<TNodeIdentity, TNodeIdentityCertificates> parent,
			bool toMeetPresence,
			bool asPrimaryServer,
			ILogger logger,
			CancellationToken cancellationToken,
			IRelayCoordinatorDelegate relayCoordinatorDelegate,
			INodeKeyContext<TNodeIdentity, TNodeIdentityCertificates> nodeKeyContext)
		{
			_nodeIdentity = nodeIdentity;
			_serverHostname = serverHostname;
			_relayTokenProvider = relayTokenProvider;
			_parent = parent;
			_logger = logger;
			_relayCoordinatorDelegate = relayCoordinatorDelegate;
			_nodeKeyContext = nodeKeyContext;
			_cancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
			ConnectedToMeetPresence = toMeetPresence;
			ConnectedAsPrimaryServer = asPrimaryServer;
		}

		public Guid? RelayServerID { get; private set; }
		public bool ConnectedAsPrimaryServer { get; set; }
		public bool ConnectedToMeetPresence { get; set; }
		public DateTime? WhenWasRelayGoingAway { get; private set; }
		public bool ServerIsGoingAway => WhenWasRelayGoingAway != null;
		public bool IsConnectedReceivedHelloAndNotGoingAway => _authenticated && !ServerIsGoingAway && !_abandoned;

		public RelayStatus RelayStatus
		{
			get
			{
				if (_abandoned)
					return new RelayStatus(RelayStatusColor.Dim, $"Relay {_serverHostname} abandoned", RelayServerID?.ToString());
				if (ServerIsGoingAway)
					return new RelayStatus(RelayStatusColor.Yellow, $"Relay {_serverHostname} going away", RelayServerID?.ToString());
				if (_authenticated)
					return new RelayStatus(RelayStatusColor.Green, $"Connected to relay {_serverHostname}", RelayServerID?.ToString());
				return new RelayStatus(RelayStatusColor.Red, $"Not connected to relay {_serverHostname}", RelayServerID?.ToString());
			}
		}

		/// <summary>
		/// Starts the connection; whenAuthenticated runs each time the relay accepts this node.
		/// </summary>
		public void Connect(Action<Guid> whenAuthenticated)
		{
			var token = _cancellationTokenSource.Token;
			_webSocketDispatcher = new WebSocketDispatcher(new ClientWebSocket(), MaxAllowedSizePerMessages, "relay-" + _serverHostname, token);
			_webSocketDispatcher.PumpMessages(async (memory, control) =>
			{
				try
				{
					var message = MessagePackSerializer.Deserialize<RelayNodeMessageToNode>(memory);
					await HandleMessage(message, whenAuthenticated);
				}
				catch (Exception e)
				{
					_logger.LogWarning(e, "relay## {host}: message from relay not handled", _serverHostname);
				}
			});
			_reauthenticateSubscription = _relayTokenProvider.ShouldReauthenticate.Subscribe(unit =>
			{
				if (_authenticated)
				{
					_ = Send(new RelayNodeRequestNewHelloMessageToRelay(true));
				}
			});
			_webSocketDispatcher.ConnectAndStartDispatching(
				new Uri("wss://" + _serverHostname + RelayNodePath),
				whenConnected: _ =>
				{
					_authenticated = false;
					_logger.LogInformation("relay## {host}: connected, waiting for hello", _serverHostname);
					return Task.CompletedTask;
				},
				shouldReconnectTask: info =>
				{
					_authenticated = false;
					_logger.LogInformation("relay## {host}: connection ended ({reason})", _serverHostname, info.Item2);
					return Task.FromResult(!_abandoned && !ServerIsGoingAway);
				},
				webSocketFactory: () => new ClientWebSocket());
		}

		private async Task HandleMessage(RelayNodeMessageToNode message, Action<Guid> whenAuthenticated)
		{
			switch (message)
			{
				case RelayNodeHelloMessageToNode hello:
				{
					RelayServerID = hello.RelayServerID;
					var relayToken = await _relayTokenProvider.TryGetToken();
					if (relayToken == null)
					{
						_logger.LogWarning("relay## {host}: no relay token, cannot authenticate", _serverHostname);
						return;
					}
					var rsa = _nodeIdentity.RSAKey;
					var contents = new RelayNodeAuthenticateMessageToRelayContents(relayToken, DateTime.UtcNow, hello.Nonce, rsa.CryptoHooksGetPublicKey());
					await Send(new RelayNodeAuthenticateMessageToRelay(new SignatureAndContentsNodeKey<RelayNodeAuthenticateMessageToRelayContents>(contents, rsa)));
					break;
				}
				case RelayNodeAuthenticationResultMessageToNode result:
				{
					_authenticated = result.Success;
					if (!result.Success || RelayServerID is not Guid relayServerID)
					{
						_logger.LogWarning("relay## {host}: authentication refused", _serverHostname);
						return;
					}
					_relayCoordinatorDelegate.UpdateConnectedToRelayServerID(relayServerID, DateTime.UtcNow);
					if (ConnectedAsPrimaryServer && _nodeIdentity.RelayNodeType == RelayNodeType.Console && result.OtherServerPresence != null)
					{
						_parent.ConnectToRemainingServers(result.OtherServerPresence.RelayServerIDs);
					}
					whenAuthenticated(relayServerID);
					break;
				}
				case RelayNodePingPongMessageToNode pong:
				{
					if (RelayServerID is Guid relayServerID)
					{
						var now = DateTime.UtcNow;
						_relayCoordinatorDelegate.UpdateRelayRTT(relayServerID, now - new DateTime(pong.Payload, DateTimeKind.Utc), now);
					}
					break;
				}
				case RelayNodeTunnelStartMessageToNode start:
				{
					var other = start.InitiatorNodeInfo.NodeID == _nodeIdentity.NodeID ? start.TargetNodeInfo : start.InitiatorNodeInfo;
					var tunnel = new OngoingRelayTunnel<TNodeIdentity, TNodeIdentityCertificates>(start.TunnelID, other, Send, _nodeKeyContext, _nodeIdentity, 0, TunnelVerified);
					lock (_lock)
					{
						_tunnels[start.TunnelID] = tunnel;
					}
					_relayCoordinatorDelegate.TunnelDispatcherCreated(tunnel.Dispatcher);
					await Send(new RelayNodeTunnelMessageMessageToRelay(start.TunnelID, ((RelayNodeTunnelMessage)tunnel.OwnNegotiationMessage).ToMsgPackBytes(), Guid.NewGuid().ToString().Split('-', 2)[0]));
					break;
				}
				case RelayNodeTunnelMessageMessageToNode tunnelMessage:
				{
					OngoingRelayTunnel<TNodeIdentity, TNodeIdentityCertificates> tunnel;
					lock (_lock)
					{
						_tunnels.TryGetValue(tunnelMessage.TunnelID, out tunnel);
					}
					if (tunnel != null)
					{
						var inner = MessagePackSerializer.Deserialize<RelayNodeTunnelMessage>(tunnelMessage.Payload);
						await tunnel.HandleTunneledMessage(inner, _logger);
					}
					break;
				}
				case RelayNodeTunnelCancelledMessageToNode cancelled:
				{
					OngoingRelayTunnel<TNodeIdentity, TNodeIdentityCertificates> tunnel;
					lock (_lock)
					{
						if (_tunnels.Remove(cancelled.TunnelID, out tunnel))
						{
							_verifiedTunnelPerNodeID.Remove(tunnel.OtherTunnelParticipantInfo.NodeID);
						}
					}
					if (tunnel != null)
					{
						tunnel.Cancel();
						_relayCoordinatorDelegate.TunnelAssociatedWithNodeInAccountCancelled(tunnel.OtherTunnelParticipantInfo.AccountID, tunnel.OtherTunnelParticipantInfo.NodeID);
					}
					break;
				}
				case RelayNodeMembershipUpdateMessageToNode membershipUpdate:
					_parent.ConnectToRemainingServers(membershipUpdate);
					break;
				case RelayNodeTagMembershipUpdateMessageToNode tagUpdate:
					_relayCoordinatorDelegate.TagMembershipInvalidatedInAccount(tagUpdate.AffectedAccountID);
					break;
				case RelayNodeUserPermissionUpdateMessageToNode userUpdate:
					_relayCoordinatorDelegate.TicketIDsInvalidated(userUpdate.UserPermissionChanges.SelectMany(c => c.InvalidatedTicketIDs).ToArray());
					break;
				case RelayNodeAccountWidePermissionUpdateMessageToNode accountUpdate:
					_relayCoordinatorDelegate.TicketIDsInvalidated(accountUpdate.AccountWidePermissionChanges.SelectMany(c => c.InvalidatedTicketIDs).ToArray());
					break;
				case RelayNodeUpdatedAuthenticationTicketMessageToNode ticketUpdate:
					_relayCoordinatorDelegate.ReceivedUpdatedAuthenticationTicket(ticketUpdate.AuthenticationTicket, ticketUpdate.ReplacementOfPreviousTicketID);
					break;
				case RelayNodeOtherNodeInAccountGoingAwayMessageToNode nodesGoingAway:
					_relayCoordinatorDelegate.ReceivedOtherNodeInAccountGoingAway(nodesGoingAway.AccountID, nodesGoingAway.NodeIDs);
					break;
				case RelayNodeRelayGoingAwayMessageToNode _:
					WhenWasRelayGoingAway = DateTime.UtcNow;
					_parent.RelayCommunicationGoingAway(this);
					break;
				case RelayNodeAvailableRelaysChangedMessageToNode _:
					_logger.LogInformation("relay## {host}: available relays changed", _serverHostname);
					break;
			}
		}

		/// <summary>
		/// A verified tunnel to a node that already had one replaces the older tunnel.
		/// </summary>
		private void TunnelVerified(RelayTunnelPossibleReplacementInfo info)
		{
			Guid? replaced = null;
			lock (_lock)
			{
				if (_verifiedTunnelPerNodeID.TryGetValue(info.OtherParticipantInfo.NodeID, out var older) && older != info.TunnelID)
				{
					replaced = older;
				}
				_verifiedTunnelPerNodeID[info.OtherParticipantInfo.NodeID] = info.TunnelID;
			}
			if (replaced is Guid oldTunnelID)
			{
				_relayCoordinatorDelegate.TunnelReplacedOlderTunnel(oldTunnelID, info.TunnelID, info.OtherParticipantInfo);
			}
		}

		private async Task Send(RelayNodeMessageToRelay message)
		{
			var dispatcher = _webSocketDispatcher;
			if (dispatcher != null && !_abandoned)
			{
				await dispatcher.EnqueueMessage(message.ToMsgPackBytes());
			}
		}

		public void IssuePingIfHasConnection()
		{
			if (_authenticated)
			{
				_ = Send(new RelayNodePingPongMessageToRelay(DateTime.UtcNow.Ticks));
			}
		}

		public void Abandon()
		{
			if (_abandoned)
				return;
			if (_authenticated)
			{
				_ = Send(new RelayNodeGoingAwayMessageToRelay(true));
			}
			_abandoned = true;
			_authenticated = false;
			_reauthenticateSubscription?.Dispose();
			List<OngoingRelayTunnel<TNodeIdentity, TNodeIdentityCertificates>> tunnels;
			lock (_lock)
			{
				tunnels = _tunnels.Values.ToList();
				_tunnels.Clear();
				_verifiedTunnelPerNodeID.Clear();
			}
			foreach (var tunnel in tunnels)
			{
				tunnel.Cancel();
			}
			_cancellationTokenSource.Cancel();
		}
	}
}
