/*
 * Signed payload of a license-check reply, named by the generic argument of
 * DirectoryCheckNodeLicenseReplyModel. It carries the node ID, the license kind, an optional trial
 * expiry, three timestamps, the environment ID, an activity token and a reply ID at keys 0 to 8.
 * DirectoryConfirmLicenseCheckRequestModel carries a Guid of the same name, ReplyID.
 */
using MessagePack;
using Obvilin.RelayCommunicationCommon;
using System;

namespace Obvilin.Backend.Client
{
    [MessagePackObject(keyAsPropertyName: false)]
    public class DirectoryCheckNodeLicenseSignedDataReplyModel : ISignedDataModel
    {
        public DirectoryCheckNodeLicenseSignedDataReplyModel(Guid nodeID, DirectoryCheckNodeLicenseKind kind, DateTime? trialExpiry, DateTime checkedTimestamp, DateTime nextCheckByTimestamp, Guid environmentID, byte[] activityToken, DateTime allowOfflineUntilTimestamp, Guid replyID)
        {
            this.NodeID = nodeID;
            this.Kind = kind;
            this.TrialExpiry = trialExpiry;
            this.CheckedTimestamp = checkedTimestamp;
            this.NextCheckByTimestamp = nextCheckByTimestamp;
            this.EnvironmentID = environmentID;
            this.ActivityToken = activityToken;
            this.AllowOfflineUntilTimestamp = allowOfflineUntilTimestamp;
            this.ReplyID = replyID;
        }

        [Key(0)]
        public Guid NodeID { get; }


        [Key(1)]
        public DirectoryCheckNodeLicenseKind Kind { get; }


        /// <summary>
        /// Nullable, so a reply can leave it empty; MessagePack writes a null value as nil.
        /// </summary>
        [Key(2)]
        public DateTime? TrialExpiry { get; }


        [Key(3)]
        public DateTime CheckedTimestamp { get; }


        [Key(4)]
        public DateTime NextCheckByTimestamp { get; }


        [Key(5)]
        public Guid EnvironmentID { get; }


        /// <summary>
        /// The token array is stored by reference, not copied.
        /// </summary>
        [Key(6)]
        public byte[] ActivityToken { get; }


        [Key(7)]
        public DateTime AllowOfflineUntilTimestamp { get; }


        [Key(8)]
        public Guid ReplyID { get; }
    }
}
