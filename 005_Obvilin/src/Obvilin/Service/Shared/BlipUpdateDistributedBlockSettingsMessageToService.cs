/*
 * Sends distributed blocking preferences to the service as five keyed values: contribute and
 * follow flags, a flag and a minute count for a follow time limit, and a local network id string.
 */
using MessagePack;

namespace Obvilin.Service.Shared
{
    [MessagePackObject]
    public class BlipUpdateDistributedBlockSettingsMessageToService : BlipMessageToService
    {
        public BlipUpdateDistributedBlockSettingsMessageToService(bool contribute, bool follow, bool followMaxDurationEnabled, int followMaxDurationMinutes, string localNetworkID) : base()
        {
            Contribute = contribute;
            Follow = follow;
            FollowMaxDurationEnabled = followMaxDurationEnabled;
            FollowMaxDurationMinutes = followMaxDurationMinutes;
            LocalNetworkID = localNetworkID;
        }

        [Key(0)]
        public bool Contribute { get; }

        [Key(1)]
        public bool Follow { get; }

        [Key(2)]
        public bool FollowMaxDurationEnabled { get; }

        /// <summary>
        /// A plain int that is neither bounded nor tied to FollowMaxDurationEnabled here, so a
        /// value is sent even when that flag is false.
        /// </summary>
        [Key(3)]
        public int FollowMaxDurationMinutes { get; }

        [Key(4)]
        public string LocalNetworkID { get; }
    }
}
