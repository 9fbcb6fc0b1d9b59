/*
 * Immutable MessagePack message to the service carrying a single integer day count under key 0.
 */
namespace Obvilin.Service.Shared
{
    [MessagePack.MessagePackObject]
    public class BlipChangeGlobalBlockListSettingsMessageToService : BlipMessageToService
    {
        public BlipChangeGlobalBlockListSettingsMessageToService(int days)
        {
            Days = days;
        }

        [MessagePack.Key(0)]
        public int Days { get; }
    }
}
