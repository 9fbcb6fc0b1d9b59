/*
 * Receives relay events as method calls: the connected and known relay servers with their
 * hostnames and RTT, tunnel creation and replacement, and invalidated tickets and tag membership.
 * It also receives updated authentication tickets, other nodes in an account going away, and
 * cancelled tunnels for a node in an account.
 */
using System;
using System.Collections.Generic;
using Obvilin.RelayNodeCommon;
using Obvilin.RelayCommunicationCommon;

namespace Obvilin.RelayNode.NodeClientCommon
{
	internal interface IRelayCoordinatorDelegate
	{
		void UpdateConnectedToRelayServerID(Guid relayServerID, DateTime timestamp);
		void UpdateKnownRelayServerID(Guid relayServerID, string hostname);
		void UpdateRelayRTT(Guid relayServerID, TimeSpan duration, DateTime whenUTC);

		void TunnelDispatcherCreated(ITunnelDispatcher tunnelDispatcher);
		void TunnelReplacedOlderTunnel(
			Guid oldTunnelID,
			Guid newTunnelID,
			TunnelParticipantInfo participantInfo);


		void TicketIDsInvalidated(IReadOnlyList<Guid> ticketIDs);
		void TagMembershipInvalidatedInAccount(Guid accountID);
		void ReceivedUpdatedAuthenticationTicket(AuthenticationTicket authenticationTicket, Guid? replacementOfPreviousTicketID);

		void ReceivedOtherNodeInAccountGoingAway(Guid accountID, IReadOnlyList<Guid> nodeIDs);
		void TunnelAssociatedWithNodeInAccountCancelled(Guid accountID, Guid nodeID);
	}
}
