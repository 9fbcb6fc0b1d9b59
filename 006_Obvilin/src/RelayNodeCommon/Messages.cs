/*
 * Defines the MessagePack wire contracts between a relay and a node: a union of messages sent to a
 * node, a union of messages sent to a relay, and the nested records they carry. Every type is
 * immutable and set only through its constructor, and each serialized property has a fixed integer
 * key, so fields go on the wire as array positions rather than by name. The ToMsgPackBytes
 * extensions serialize through the abstract base type, which makes MessagePack write the union tag
 * ahead of the body so the receiver can rebuild the right subclass.
 */
using System;
using System.Collections.Generic;
using MessagePack;
using Obvilin.RelayCommunicationCommon;

namespace Obvilin.RelayNodeCommon
{
	/// <summary>
	/// The receiver reads tags 0 through 13 to choose a subclass. Renumbering or reusing a tag
	/// would make a peer that still uses the old numbering decode a message as the wrong type.
	/// </summary>
	[Union(0, typeof(RelayNodeHelloMessageToNode))]
	[Union(1, typeof(RelayNodeAuthenticationResultMessageToNode))]
	[Union(2, typeof(RelayNodePingPongMessageToNode))]
	[Union(3, typeof(RelayNodeTunnelStartMessageToNode))]
	[Union(4, typeof(RelayNodeTunnelMessageMessageToNode))]
	[Union(5, typeof(RelayNodeMembershipUpdateMessageToNode))]
	[Union(6, typeof(RelayNodeTunnelCancelledMessageToNode))]
	[Union(7, typeof(RelayNodeTagMembershipUpdateMessageToNode))]
	[Union(8, typeof(RelayNodeUserPermissionUpdateMessageToNode))]
	[Union(9, typeof(RelayNodeAccountWidePermissionUpdateMessageToNode))]
	[Union(10, typeof(RelayNodeUpdatedAuthenticationTicketMessageToNode))]
	[Union(11, typeof(RelayNodeRelayGoingAwayMessageToNode))]
	[Union(12, typeof(RelayNodeAvailableRelaysChangedMessageToNode))]
	[Union(13, typeof(RelayNodeOtherNodeInAccountGoingAwayMessageToNode))]
	[MessagePackObject]
	public abstract class RelayNodeMessageToNode
	{
		/// <summary>
		/// The constructor is protected, so only union members are instantiated. The base declares
		/// no keyed members of its own.
		/// </summary>
		protected RelayNodeMessageToNode(){ }
	}

	[MessagePackObject]
	public class RelayNodeHelloMessageToNode : RelayNodeMessageToNode
	{
		/// <summary>
		/// MessagePack fills these get-only properties by calling this constructor. Its parameters
		/// must keep matching the keyed properties in count and type.
		/// </summary>
		public RelayNodeHelloMessageToNode(
			byte[] nonce,
			string serverIdentifier,
			string locationGroup,
			Guid relayServerID)
		{
			Nonce = nonce;
			ServerIdentifier = serverIdentifier;
			LocationGroup = locationGroup;
			RelayServerID = relayServerID;
		}

		/// <summary>
		/// Keys are array positions: Nonce is element 0 and RelayServerID is element 3. Changing a
		/// key shifts what the other side reads into each property.
		/// </summary>
		[Key(0)]
		public byte[] Nonce { get; }

		[Key(1)]
		public string ServerIdentifier { get; }

		[Key(2)]
		public string LocationGroup { get; }

		[Key(3)]
		public Guid RelayServerID { get; }
	}

	[MessagePackObject]
	public class RelayNodeAuthenticationResultMessageToNode : RelayNodeMessageToNode
	{
		/// <summary>
		/// OtherServerPresence is a nested keyed object. Its own keys start again at 0, independent
		/// of this message's keys.
		/// </summary>
		public RelayNodeAuthenticationResultMessageToNode( bool success, RelayNodeOtherServerPresence otherServerPresence)
		{
			Success = success;
			OtherServerPresence = otherServerPresence;
		}

		[Key(0)]
		public bool Success { get; }

		[Key(1)]
		public RelayNodeOtherServerPresence OtherServerPresence { get; }
	}

	[MessagePackObject]
	public class RelayNodePingPongMessageToNode : RelayNodeMessageToNode
	{
		/// <summary>
		/// The ping body is one long at key 0, the same shape as the relay-bound
		/// RelayNodePingPongMessageToRelay.
		/// </summary>
		public RelayNodePingPongMessageToNode(long payload)
		{
			Payload = payload;
		}

		[Key(0)]
		public long Payload { get; }
	}

	/// <summary>
	/// This type has no union tag. It is only serialized as the OtherServerPresence field of the
	/// authentication result.
	/// </summary>
	[MessagePackObject]
	public class RelayNodeOtherServerPresence
	{
		public RelayNodeOtherServerPresence(IReadOnlyList<Guid> relayServerIDs)
		{
			RelayServerIDs = relayServerIDs;
		}

		[Key(0)]
		public IReadOnlyList<Guid> RelayServerIDs { get; }
	}

	[MessagePackObject]
	public class RelayNodeTunnelMessageMessageToNode : RelayNodeMessageToNode
	{
		/// <summary>
		/// The payload is carried as an opaque byte array. TunnelID is the same Guid that the
		/// tunnel start and cancel messages carry.
		/// </summary>
		public RelayNodeTunnelMessageMessageToNode(Guid tunnelID, byte[] payload)
		{
			TunnelID = tunnelID;
			Payload = payload;
		}

		[Key(0)]
		public Guid TunnelID { get; }

		[Key(1)]
		public byte[] Payload { get; }
	}

	[MessagePackObject]
	public class RelayNodeTunnelCancelledMessageToNode : RelayNodeMessageToNode
	{
		public RelayNodeTunnelCancelledMessageToNode(Guid tunnelID)
		{
			TunnelID = tunnelID;
		}

		[Key(0)]
		public Guid TunnelID { get; }
	}

	[MessagePackObject]
	public class RelayNodeTagMembershipUpdateMessageToNode : RelayNodeMessageToNode
	{
		/// <summary>
		/// Only the affected account's ID is sent. No details of the membership change travel in
		/// this message.
		/// </summary>
		public RelayNodeTagMembershipUpdateMessageToNode(Guid affectedAccountID)
		{
			AffectedAccountID = affectedAccountID;
		}

		[Key(0)]
		public Guid AffectedAccountID { get; }
	}

	[MessagePackObject]
	public class RelayNodeUserPermissionUpdateMessageToNode : RelayNodeMessageToNode
	{
		/// <summary>
		/// One message can batch changes for several accounts and users. Each entry lists the
		/// ticket IDs it invalidates.
		/// </summary>
		public RelayNodeUserPermissionUpdateMessageToNode(IReadOnlyList<RelayNodeUserPermissionChange> userPermissionChanges )
		{
			UserPermissionChanges = userPermissionChanges;
		}

		[Key(0)]
		public IReadOnlyList<RelayNodeUserPermissionChange> UserPermissionChanges { get; }
	}

	[MessagePackObject]
	public class RelayNodeUserPermissionChange
	{
		/// <summary>
		/// An empty InvalidatedTicketIDs list is still a valid entry. The per-user change differs
		/// from the account-wide one only by UserID.
		/// </summary>
		public RelayNodeUserPermissionChange(Guid accountID, Guid userID, IReadOnlyList<Guid> invalidatedTicketIDs)
		{
			AccountID = accountID;
			UserID = userID;
			InvalidatedTicketIDs = invalidatedTicketIDs;
		}

		[Key(0)]
		public Guid AccountID { get; }

		[Key(1)]
		public Guid UserID { get; }

		[Key(2)]
		public IReadOnlyList<Guid> InvalidatedTicketIDs { get; }
	}

	[MessagePackObject]
	public class RelayNodeUpdatedAuthenticationTicketMessageToNode : RelayNodeMessageToNode
	{
		/// <summary>
		/// ReplacementOfPreviousTicketID is nullable, so a ticket may arrive with no previous
		/// ticket ID. MessagePack writes it as nil in that case.
		/// </summary>
		public RelayNodeUpdatedAuthenticationTicketMessageToNode( AuthenticationTicket authenticationTicket, Guid? replacementOfPreviousTicketID)
		{
			AuthenticationTicket = authenticationTicket;
			ReplacementOfPreviousTicketID = replacementOfPreviousTicketID;
		}

		[Key(0)]
		public AuthenticationTicket AuthenticationTicket { get; }

		[Key(1)]
		public Guid? ReplacementOfPreviousTicketID { get; }
	}

	[MessagePackObject]
	public class RelayNodeRelayGoingAwayMessageToNode : RelayNodeMessageToNode
	{
		/// <summary>
		/// The union tag alone carries this message's meaning. Dummy gives the body a single keyed
		/// field and holds no other data in the code shown.
		/// </summary>
		public RelayNodeRelayGoingAwayMessageToNode(bool dummy)
		{
			Dummy = dummy;
		}

		[Key(0)]
		public bool Dummy { get; }
	}

	[MessagePackObject]
	public class RelayNodeAvailableRelaysChangedMessageToNode : RelayNodeMessageToNode
	{
		public RelayNodeAvailableRelaysChangedMessageToNode(bool dummy)
		{
			Dummy = dummy;
		}

		[Key(0)]
		public bool Dummy { get; }
	}

	[MessagePackObject]
	public class RelayNodeOtherNodeInAccountGoingAwayMessageToNode : RelayNodeMessageToNode
	{
		/// <summary>
		/// NodeIDs can list several nodes of one account in a single message.
		/// </summary>
		public RelayNodeOtherNodeInAccountGoingAwayMessageToNode(Guid accountID, IReadOnlyList<Guid> nodeIDs)
		{
			AccountID = accountID;
			NodeIDs = nodeIDs;
		}

		[Key(0)]
		public Guid AccountID { get; }

		[Key(1)]
		public IReadOnlyList<Guid> NodeIDs { get; }
	}

	[MessagePackObject]
	public class RelayNodeAccountWidePermissionUpdateMessageToNode : RelayNodeMessageToNode
	{
		public RelayNodeAccountWidePermissionUpdateMessageToNode(IReadOnlyList<RelayNodeAccountWidePermissionChange> accountWidePermissionChanges )
		{
			AccountWidePermissionChanges = accountWidePermissionChanges;
		}

		[Key(0)]
		public IReadOnlyList<RelayNodeAccountWidePermissionChange> AccountWidePermissionChanges { get; }
	}

	[MessagePackObject]
	public class RelayNodeAccountWidePermissionChange
	{
		/// <summary>
		/// AccountID at key 0 is followed directly by the invalidated tickets at key 1, because
		/// this change has no UserID.
		/// </summary>
		public RelayNodeAccountWidePermissionChange(Guid accountID, IReadOnlyList<Guid> invalidatedTicketIDs )
		{
			AccountID = accountID;
			InvalidatedTicketIDs = invalidatedTicketIDs;
		}

		[Key(0)]
		public Guid AccountID { get; }

		[Key(1)]
		public IReadOnlyList<Guid> InvalidatedTicketIDs { get; }
	}

	[MessagePackObject]
	public class RelayNodeTunnelStartMessageToNode : RelayNodeMessageToNode
	{
		/// <summary>
		/// Both participants are described in full, so the receiving node gets the initiator's and
		/// the target's node, account, type, platform and version together.
		/// </summary>
		public RelayNodeTunnelStartMessageToNode(Guid tunnelID, TunnelParticipantInfo initiatorNodeInfo, TunnelParticipantInfo targetNodeInfo)
		{
			TunnelID = tunnelID;
			InitiatorNodeInfo = initiatorNodeInfo;
			TargetNodeInfo = targetNodeInfo;
		}

		[Key(0)]
		public Guid TunnelID { get; }

		[Key(1)]
		public TunnelParticipantInfo InitiatorNodeInfo { get; }

		[Key(2)]
		public TunnelParticipantInfo TargetNodeInfo { get; }
	}

	[MessagePackObject]
	public class TunnelParticipantInfo
	{
		/// <summary>
		/// MessagePack writes the two enum values as their underlying numbers, so renumbering
		/// RelayNodeType or RelayPlatformID members changes what the peer decodes.
		/// </summary>
		public TunnelParticipantInfo(Guid nodeID, Guid accountID, RelayNodeType relayNodeType, RelayPlatformID relayPlatformID, int version)
		{
			NodeID = nodeID;
			AccountID = accountID;
			RelayNodeType = relayNodeType;
			RelayPlatformID = relayPlatformID;
			Version = version;
		}

		[Key(0)]
		public Guid NodeID { get; }

		[Key(1)]
		public Guid AccountID { get; }

		[Key(2)]
		public RelayNodeType RelayNodeType { get; }

		[Key(3)]
		public RelayPlatformID RelayPlatformID { get; }

		[Key(4)]
		public int Version { get; }
	}

	[MessagePackObject]
	public class RelayNodeMembershipUpdateMessageToNode : RelayNodeMessageToNode
	{
		public RelayNodeMembershipUpdateMessageToNode(IReadOnlyList<RelayNodeMembershipChange> membershipChanges)
		{
			MembershipChanges = membershipChanges;
		}

		[Key(0)]
		public IReadOnlyList<RelayNodeMembershipChange> MembershipChanges { get; }
	}

	[MessagePackObject]
	public class RelayNodeMembershipChange
	{
		/// <summary>
		/// Each entry pairs one relay server with one account. Appeared distinguishes the two
		/// directions of the change.
		/// </summary>
		public RelayNodeMembershipChange(Guid relayServerID, Guid accountID, bool appeared)
		{
			RelayServerID = relayServerID;
			AccountID = accountID;
			Appeared = appeared;
		}

		[Key(0)]
		public Guid RelayServerID { get; }

		[Key(1)]
		public Guid AccountID { get; }

		[Key(2)]
		public bool Appeared { get; }
	}

	/// <summary>
	/// Relay-bound tags 0 through 4 form their own numbering. They may repeat the node-bound
	/// numbers because each side deserializes against a known base type.
	/// </summary>
	[Union(0, typeof(RelayNodeAuthenticateMessageToRelay))]
	[Union(1, typeof(RelayNodePingPongMessageToRelay))]
	[Union(2, typeof(RelayNodeGoingAwayMessageToRelay))]
	[Union(3, typeof(RelayNodeTunnelMessageMessageToRelay))]
	[Union(4, typeof(RelayNodeRequestNewHelloMessageToRelay))]
	[MessagePackObject]
	public abstract class RelayNodeMessageToRelay
	{
		protected RelayNodeMessageToRelay() { }
	}

	[MessagePackObject]
	public class RelayNodeAuthenticateMessageToRelay : RelayNodeMessageToRelay
	{
		/// <summary>
		/// The authenticate message carries no plain fields. Its contents travel inside the generic
		/// signature wrapper.
		/// </summary>
		public RelayNodeAuthenticateMessageToRelay(SignatureAndContentsNodeKey<RelayNodeAuthenticateMessageToRelayContents> signatureAndContents)
		{
			SignatureAndContents = signatureAndContents;
		}

		[Key(0)]
		public SignatureAndContentsNodeKey<RelayNodeAuthenticateMessageToRelayContents> SignatureAndContents { get; }
	}

	[MessagePackObject]
	public class RelayNodePingPongMessageToRelay : RelayNodeMessageToRelay
	{
		public RelayNodePingPongMessageToRelay(long payload)
		{
			Payload = payload;
		}

		[Key(0)]
		public long Payload { get; }
	}

	[MessagePackObject]
	public class RelayNodeGoingAwayMessageToRelay : RelayNodeMessageToRelay
	{
		public RelayNodeGoingAwayMessageToRelay(bool dummy)
		{
			Dummy = dummy;
		}

		[Key(0)]
		public bool Dummy { get; }
	}

	[MessagePackObject]
	public class RelayNodeTunnelMessageMessageToRelay : RelayNodeMessageToRelay
	{
		public RelayNodeTunnelMessageMessageToRelay(Guid tunnelID, byte[] payload, string tracingID)
		{
			TunnelID = tunnelID;
			Payload = payload;
			TracingID = tracingID;
		}

		[Key(0)]
		public Guid TunnelID { get; }

		[Key(1)]
		public byte[] Payload { get; }

		[Key(2)]
		public string TracingID { get; }
	}

	[MessagePackObject]
	public class RelayNodeRequestNewHelloMessageToRelay : RelayNodeMessageToRelay
	{
		public RelayNodeRequestNewHelloMessageToRelay(bool dummy)
		{
			Dummy = dummy;
		}

		[Key(0)]
		public bool Dummy { get; }
	}

	[MessagePackObject]
	public class RelayNodeAuthenticateMessageToRelayContents : ISignedContentsNodeSignature
	{
		/// <summary>
		/// MessagePack writes CurrentTimestamp with its timestamp extension, so the value is read
		/// back as UTC.
		/// </summary>
		public RelayNodeAuthenticateMessageToRelayContents(byte[] relayAccessToken, DateTime currentTimestamp, byte[] nonce, byte[] publicNodeKeyForSignature)
		{
			RelayAccessToken = relayAccessToken;
			CurrentTimestamp = currentTimestamp;
			Nonce = nonce;
			PublicNodeKeyForSignature = publicNodeKeyForSignature;
		}

		[Key(0)]
		public byte[] RelayAccessToken { get; }

		[Key(1)]
		public DateTime CurrentTimestamp { get; }

		[Key(2)]
		public byte[] Nonce { get; }

		[Key(3)]
		public byte[] PublicNodeKeyForSignature { get; }
	}

	public static class MsgPackObjectExtensionsRelayBackend
	{
		/// <summary>
		/// Serialize is called with the abstract base as the generic type, so the union formatter
		/// writes a tag-and-body pair. Serializing under a subclass type would leave out the tag
		/// the receiver needs.
		/// </summary>
		public static byte[] ToMsgPackBytes(this RelayNodeMessageToNode obj)
		{
			return MessagePackSerializer.Serialize(obj);
		}

		public static byte[] ToMsgPackBytes(this RelayNodeMessageToRelay obj)
		{
			return MessagePackSerializer.Serialize(obj);
		}
	}
}
