/*
 * Builds and sends the remote-status messages exchanged over a relay link. Each Send method wraps
 * its message in a RemoteStatusRelayMessageFrame, packs it with MessagePack, and hands the bytes
 * to a single node through SendMessageToNode or to the account through SendMessageToAccount with a
 * one-element target-type list. The abstract RemoteStatusRelayMessage maps short codes to its
 * concrete request, response and status types so the receiver can unpack the right one. The IP
 * range classes put only IPv4 endpoints on the wire and rebuild an IPRange from them on first
 * read.
 */
using System;
using MsgPack.Serialization;
using Newtonsoft.Json;
using Obvilin.ProviderInterface;
using Obvilin.RemoteStatus.Common.Communication;

namespace Obvilin.RemoteStatus.Common.Communication
{
    /// <summary>
    /// Extension methods to wrap remote status relay messages and send them over a relay link.
    /// </summary>
    internal static class RelayLinkMessageExtensions
    {
        /// <summary>
        /// Sets the message as the frame's Data and packs the whole frame as a single object; the
        /// concrete type travels through the known-type attributes on RemoteStatusRelayMessage, so
        /// every message class sent this way needs an entry there.
        /// </summary>
        public static byte[] WrapForSending(this RelayLink relayLink, RemoteStatusRelayMessage message)
        {
            RemoteStatusRelayMessageFrame frame = new RemoteStatusRelayMessageFrame();
            frame.Data = message;
            MessagePackSerializer<RemoteStatusRelayMessageFrame> serializer = MessagePackSerializer.Get<RemoteStatusRelayMessageFrame>();
            byte[] data = serializer.PackSingleObject(frame);
            return data;
        }

        public static void SendPleaseAnnounce(this RelayLink relayLink)
        {
            // The please-announce request goes to the account with target type "s", while the
            // client-list, status and section messages below use "a"; changing either string
            // changes the target-type filter sent with the message. Space is left unset, so it
            // packs as zero.
            relayLink.SendMessageToAccount(WrapForSending(relayLink, new RemoteStatusRelayPleaseAnnounceStatus()),
                new[] { "s" });
        }

        public static void SendConsoleAffectedClientList(this RelayLink relayLink, RemoteStatusRelayConsoleAffectedClientList status)
        {
            relayLink.SendMessageToAccount(WrapForSending(relayLink, status), new[] { "a" });
        }
        public static void SendStatusAnnouncement(this RelayLink relayLink, RemoteStatusRelayStatusResult status)
        {
            // The status result is not sent on its own but wrapped in a
            // RemoteStatusRelayStatusAnnouncement, the type registered under "SA".
            relayLink.SendMessageToAccount(
                WrapForSending(relayLink, new RemoteStatusRelayStatusAnnouncement { Status = status }),
                new[] { "a" });
        }
        /// <summary>
        /// The update goes only to the node given; SendSectionStatusUpdateToAccount sends the same
        /// message type to the account with target type "a" instead.
        /// </summary>
        public static void SendSectionStatusUpdate(this RelayLink relayLink, IRelayLinkNode node, RemoteStatusRelaySectionUpdate update)
        {
            relayLink.SendMessageToNode(WrapForSending(relayLink, update), node);
        }
        public static void SendSectionStatusUpdateToAccount(this RelayLink relayLink, RemoteStatusRelaySectionUpdate update)
        {
            relayLink.SendMessageToAccount(WrapForSending(relayLink, update), new[] { "a" });
        }
        public static void SendSectionStatusToAccount(this RelayLink relayLink, RemoteStatusRelaySectionedStatusWrapper sectionedStatus)
        {
            relayLink.SendMessageToAccount(WrapForSending(relayLink, sectionedStatus), new[] { "a" });
        }

        public static void SendExportSettingsRequest(this RelayLink relayLink, IRelayLinkNode node, RemoteStatusRelayExportSettingsRequest req)
        {
            relayLink.SendMessageToNode(WrapForSending(relayLink, req), node);
        }
        public static void SendExportSettingsResponse(this RelayLink relayLink, IRelayLinkNode node, RemoteStatusRelayExportSettingsResponse response)
        {
            relayLink.SendMessageToNode(WrapForSending(relayLink, response), node);
        }

        public static void SendFullStatusRequest(this RelayLink relayLink, IRelayLinkNode node, RemoteStatusRelayEnableFullStatusRequest req)
        {
            relayLink.SendMessageToNode(WrapForSending(relayLink, req), node);
        }

        public static void SendBanForgiveRequest(this RelayLink relayLink, IRelayLinkNode node, RemoteStatusRelayBanForgiveRequest req)
        {
            relayLink.SendMessageToNode(WrapForSending(relayLink, req), node);
        }

        public static void SendBanInfoRequest(this RelayLink relayLink, IRelayLinkNode node, RemoteStatusRelayBanInfoRequest req)
        {
            relayLink.SendMessageToNode(WrapForSending(relayLink, req), node);
        }
        public static void SendBanInfoResponse(this RelayLink relayLink, IRelayLinkNode node, RemoteStatusRelayBanInfoResponse response)
        {
            relayLink.SendMessageToNode(WrapForSending(relayLink, response), node);
        }
    }

    /// <summary>
    /// Codes must be unique across this list and are part of the wire format. Where a request and
    /// its response share a prefix (ES, BI), the "&gt;" and "&lt;" suffixes tell them apart.
    /// </summary>
    [MessagePackKnownType("PA", typeof(RemoteStatusRelayPleaseAnnounceStatus))]
    [MessagePackKnownType("Bf", typeof(RemoteStatusRelayBanForgiveRequest))]
    [MessagePackKnownType("CL", typeof(RemoteStatusRelayConsoleAffectedClientList))]
    [MessagePackKnownType("SA", typeof(RemoteStatusRelayStatusAnnouncement))]
    [MessagePackKnownType("ES>", typeof(RemoteStatusRelayExportSettingsRequest))]
    [MessagePackKnownType("ES<", typeof(RemoteStatusRelayExportSettingsResponse))]
    [MessagePackKnownType("BI>", typeof(RemoteStatusRelayBanInfoRequest))]
    [MessagePackKnownType("BI<", typeof(RemoteStatusRelayBanInfoResponse))]
    [MessagePackKnownType("S+>", typeof(RemoteStatusRelayEnableFullStatusRequest))]
    [MessagePackKnownType("Su", typeof(RemoteStatusRelaySectionUpdate))]
    [MessagePackKnownType("S1", typeof(RemoteStatusRelaySectionedStatusWrapper))]
    public abstract class RemoteStatusRelayMessage
    {
    }

    /// <summary>
    /// Asks the receiving nodes to announce their current status.
    /// </summary>
    public class RemoteStatusRelayPleaseAnnounceStatus : RemoteStatusRelayMessage
    {
        /// <summary>
        /// Space is the only packed member of this message.
        /// </summary>
        [MessagePackMember(0)]
        public int Space
        {
            get;
            set;
        }
    }

    public class RemoteStatusRelayConsoleAffectedClientList : RemoteStatusRelayMessage
    {
        [MessagePackMember(0)]
        public int Space
        {
            get;
            set;
        }
    }

    public class RemoteStatusRelayExportSettingsRequest : RemoteStatusRelayMessage
    {
        [MessagePackMember(0)]
        public Guid RequestID
        {
            get;
            set;
        }

        [MessagePackMember(1)]
        public string[] QualifiedKeys
        {
            get;
            set;
        }

        [MessagePackMember(2)]
        public bool IncludeLicenseKey
        {
            get;
            set;
        }
    }
    public class RemoteStatusRelayExportSettingsResponse : RemoteStatusRelayMessage
    {
        [MessagePackMember(0)]
        public Guid ResponseToRequestID
        {
            get;
            set;
        }

        [MessagePackMember(1)]
        public byte[] File
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Controls full status.
    /// </summary>
    public class RemoteStatusRelayEnableFullStatusRequest : RemoteStatusRelayMessage
    {
        [MessagePackMember(0)]
        public Guid RequestID
        {
            get;
            set;
        }

        [MessagePackMember(1)]
        public bool Enable
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Requests that the ban on an IP address be forgiven.
    /// </summary>
    public class RemoteStatusRelayBanForgiveRequest : RemoteStatusRelayMessage
    {
        [MessagePackMember(0)]
        public Guid RequestID
        {
            get;
            set;
        }

        /// <summary>
        /// The address to forgive is packed as a RemoteStatusRelayIPSingle, so only its
        /// SingleAddress crosses the wire.
        /// </summary>
        [MessagePackMember(1)]
        public RemoteStatusRelayIPSingle IPAddress
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Requests the ban info from a node.
    /// </summary>
    public class RemoteStatusRelayBanInfoRequest : RemoteStatusRelayMessage
    {
        [MessagePackMember(0)]
        public Guid RequestID
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Response to a request for ban info.
    /// </summary>
    public class RemoteStatusRelayBanInfoResponse : RemoteStatusRelayMessage
    {
        [MessagePackMember(0)]
        public Guid ResponseToRequestID
        {
            get;
            set;
        }

        [MessagePackMember(1)]
        public RemoteStatusRelayBanInfoWrapper BanInfoWrapper
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Range of IPv4 addresses packed as its Start and End endpoints; the IPRange view is built
    /// from them and is not serialized.
    /// </summary>
    public sealed class RemoteStatusRelayIPSpan : RemoteStatusRelayIPRange
    {
        [MessagePackMember(0)]
        public RemoteStatusRelayIPv4Address Start
        {
            get;
            set;
        }

        [MessagePackMember(1)]
        public RemoteStatusRelayIPv4Address End
        {
            get;
            set;
        }

        /// <summary>
        /// Cache for the IPRange getter, ignored by both serializers, so it never travels and is
        /// null on a freshly unpacked object.
        /// </summary>
        [JsonIgnore]
        [MessagePackIgnore]
        private IPRange _range;

        [JsonIgnore]
        [MessagePackIgnore]
        public override IPRange IPRange
        {
            get
            {
                // A missing endpoint on either side gives no range rather than a partial one.
                if (Start == null || End == null)
                    return null;

                // The range is built once on first read and then kept; if Start or End is assigned
                // directly afterward, the getter still returns the range from the first read, so
                // change endpoints through the IPRange setter.
                if (_range == null)
                    _range = new IPRange(Start.IPAddress, End.IPAddress);

                return _range;
            }
            set
            {
                // Null clears both endpoints and the cache, so the getter then returns null.
                if (value == null)
                {
                    Start = End = null;
                    _range = null;
                }
                else
                {
                    // Endpoints are rebuilt from the range's FirstAddress and LastAddress, keeping
                    // the packed fields in step with the cached range.
                    _range = value;
                    Start = new RemoteStatusRelayIPv4Address { IPAddress = _range.FirstAddress };
                    End = new RemoteStatusRelayIPv4Address { IPAddress = _range.LastAddress };
                }
            }
        }
    }

    /// <summary>
    /// Single address packed as one IPv4 endpoint; its IPRange is an IPSingle built from that
    /// address.
    /// </summary>
    public sealed class RemoteStatusRelayIPSingle : RemoteStatusRelayIPRange
    {
        [MessagePackMember(0)]
        public RemoteStatusRelayIPv4Address SingleAddress
        {
            get;
            set;
        }

        [MessagePackIgnore]
        [JsonIgnore]
        private IPRange _range;

        [MessagePackIgnore]
        [JsonIgnore]
        public override IPRange IPRange
        {
            get
            {
                if (SingleAddress == null)
                    return null;

                // Same build-once cache as IPSpan: changing SingleAddress after the first read
                // does not refresh the returned range.
                if (_range == null)
                    _range = new IPSingle(SingleAddress.IPAddress);

                return _range;
            }
            set
            {
                if (value == null)
                {
                    SingleAddress = null;
                    _range = null;
                }
                else
                {
                    // Only FirstAddress is copied to SingleAddress, so if a wider range is
                    // assigned, the getter still returns the whole range locally while the packed
                    // form keeps only its first address.
                    _range = value;
                    SingleAddress = new RemoteStatusRelayIPv4Address { IPAddress = _range.FirstAddress };
                }
            }
        }
    }
}
