/*
 * Sends shared-block settings as four keyed values. It mirrors the distributed variant but has a
 * single Enabled flag in place of that one's separate Contribute and Follow flags.
 */
using MessagePack;

namespace Obvilin.Service.Shared
{
    [MessagePackObject]
    public class BlipUpdateSharedBlockSettingsMessageToService : BlipMessageToService
    {
        public BlipUpdateSharedBlockSettingsMessageToService(bool enabled, bool followMaxDurationEnabled, int followMaxDurationMinutes, string localNetworkID) : base()
        {
            Enabled = enabled;
            FollowMaxDurationEnabled = followMaxDurationEnabled;
            FollowMaxDurationMinutes = followMaxDurationMinutes;
            LocalNetworkID = localNetworkID;
        }

        [Key(0)]
        public bool Enabled { get; }

        [Key(1)]
        public bool FollowMaxDurationEnabled { get; }

        /// <summary>
        /// Sent as a plain int whatever FollowMaxDurationEnabled holds.
        /// </summary>
        [Key(2)]
        public int FollowMaxDurationMinutes { get; }

        [Key(3)]
        public string LocalNetworkID { get; }
    }
}
