using MessagePack;

namespace Obvilin.Service.Shared
{
    /// <summary>
    /// Sent from a client to a Blip server. Requests a change to the blocking provider setting.
    /// </summary>
    [MessagePackObject]
    public class BlipChangeSetBlockingProviderSettingsMessageToService : BlipMessageToService
    {
        public BlipChangeSetBlockingProviderSettingsMessageToService(string blockingProvider)
        {
            BlockingProvider = blockingProvider;
        }

        /// <summary>
        /// Key 0 is the wire position of this field; changing it breaks compatibility with the
        /// receiving side.
        /// </summary>
        [Key(0)]
        public string BlockingProvider { get; }
    }
}
