using System;
using System.Collections.Generic;
using MessagePack;
using Obvilin.RelayCommunicationCommon;

namespace Obvilin.Backend.Client
{
    /// <summary>
    /// A relay access token and the UTC time after which relays no longer accept it.
    /// </summary>
    [MessagePackObject(keyAsPropertyName: false)]
    public class DirectoryNodeIssueRelayTokenSignedDataReplyModel : ISignedDataModel
    {
        public DirectoryNodeIssueRelayTokenSignedDataReplyModel(byte[] relayAccessToken, DateTime useTokenBy)
        {
            RelayAccessToken = relayAccessToken;
            UseTokenBy = useTokenBy;
        }

        [Key(0)]
        public byte[] RelayAccessToken { get; }

        [Key(1)]
        public DateTime UseTokenBy { get; }
    }
}
