/*
 * Immutable MessagePack message to the service naming a blocking provider as a string under key 0.
 */
namespace Obvilin.Service.Shared
{
    [MessagePack.MessagePackObject]
    public class BlipChangeSetBlockingProviderSettingsMessageToService : BlipMessageToService
    {
        public BlipChangeSetBlockingProviderSettingsMessageToService(string blockingProvider)
        {
            BlockingProvider = blockingProvider;
        }

        [MessagePack.Key(0)]
        public string BlockingProvider { get; }
    }
}
