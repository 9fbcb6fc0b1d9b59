using MessagePack;

namespace Obvilin.Service.Shared
{
    /// <summary>
    /// Sent from a client to a Blip server. Requests a change to MaxMind settings.
    /// </summary>
    [MessagePackObject]
    public class BlipChangeMaxMindSettingsMessageToService : BlipMessageToService
    {
        public BlipChangeMaxMindSettingsMessageToService(string accountID, string licenseKey)
        {
            AccountID = accountID;
            LicenseKey = licenseKey;
        }

        /// <summary>
        /// The MessagePack keys fix the wire order; renumbering or reusing a key breaks
        /// compatibility with the receiving side.
        /// </summary>
        [Key(0)]
        public string AccountID { get; }

        [Key(1)]
        public string LicenseKey { get; }
    }
}
