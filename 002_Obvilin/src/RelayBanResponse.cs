using MsgPack.Serialization;
using Obvilin.RemoteStatus.Common.Communication;

public sealed class RelayBanResponse : MessageBase
{
    private System.Guid responseToRequestId;
    private RemoteStatusRelayBanInfoWrapper banInfoWrapper;

    public RelayBanResponse()
    {
    }

    /// <summary>
    /// MessagePack keys these members by index. Renumbering either index changes how messages
    /// exchanged with the other side are read.
    /// </summary>
    [MessagePackMember(0)]
    public System.Guid ResponseToRequestID
    {
        get
        {
            return responseToRequestId;
        }
        set
        {
            responseToRequestId = value;
        }
    }

    [MessagePackMember(1)]
    public RemoteStatusRelayBanInfoWrapper BanInfoWrapper
    {
        get
        {
            return banInfoWrapper;
        }
        set
        {
            banInfoWrapper = value;
        }
    }
}
