/*
 * Defines the MessagePack shapes of relayed traffic: a wrapper made of a header, an encrypted
 * payload and a signature, and a RelayedMessage whose Data is one of three payload kinds chosen by
 * a known-type code. The header names the sender and recipient and carries an optional role
 * filter. Connected and disconnected notices both carry node IDs and tallies and differ only in
 * their type code.
 */
using MsgPack.Serialization;

namespace Obvilin.RemoteStatus.Common.Communication
{
    /// <summary>
    /// A wrapper for encapsulating other data payloads in server messages.
    /// </summary>
    public class RelayedMessageWrapperHeader
    {
        /// <summary>
        /// MessagePackMember indexes fix each field's slot on the wire, so renumbering or reusing
        /// one breaks exchange with peers built against the old order.
        /// </summary>
        [MessagePackMember(0)]
        public System.Guid SenderID
        {
            get;
            set;
        }

        [MessagePackMember(1)]
        public System.Guid RecipientID
        {
            get;
            set;
        }

        [MessagePackMember(2)]
        public byte[] EncryptedDataHash
        {
            get;
            set;
        }

        ///<summary>
        /// Optional filter on role, ensures the message is only delivered to clients that match one of the roles.
        ///</summary>
        [MessagePackMember(3)]
        public string[] TargetTypes
        {
            get;
            set;
        }
    }

    public class RelayedMessageWrapper
    {
        [MessagePackMember(0)]
        public RelayedMessageWrapperHeader Header
        {
            get;
            set;
        }

        [MessagePackMember(1)]
        public byte[] EncryptedData
        {
            get;
            set;
        }

        [MessagePackMember(2)]
        public byte[] Signature
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Empty base that lets RelayedMessage.Data hold either a relayed payload or a connect or
    /// disconnect notice.
    /// </summary>
    public abstract class RelayedOrFlowMessageData
    {
    }

    public class FlowMessageConnectedData : RelayedOrFlowMessageData
    {
        [MessagePackMember(0)]
        public System.Guid[] NodeIDs
        {
            get;
            set;
        }

        [MessagePackMember(1)]
        public TargetTypeTally[] TargetTypeTallies { get; set; }
    }

    public class FlowMessageDisconnectedData : RelayedOrFlowMessageData
    {
        [MessagePackMember(0)]
        public System.Guid[] NodeIDs
        {
            get;
            set;
        }

        [MessagePackMember(1)]
        public TargetTypeTally[] TargetTypeTallies { get; set; }
    }

    public class RelayedMessageData : RelayedOrFlowMessageData
    {
        [MessagePackMember(0)]
        public byte[] Data
        {
            get;
            set;
        }
    }

    public class RelayedMessage
    {
        /// <summary>
        /// Each known-type code is written with the value so the reader can rebuild the concrete
        /// subclass; a new subclass needs its own unique code here.
        /// </summary>
        [MessagePackKnownType("x", typeof(FlowMessageDisconnectedData))]
        [MessagePackKnownType("d", typeof(RelayedMessageData))]
        [MessagePackKnownType("c", typeof(FlowMessageConnectedData))]
        public RelayedOrFlowMessageData Data
        {
            get;
            set;
        }

        public RelayedMessage(RelayedOrFlowMessageData data)
        {
            Data = data;
        }
    }
}
