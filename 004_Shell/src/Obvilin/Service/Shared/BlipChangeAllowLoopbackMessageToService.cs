/*
 * Immutable MessagePack message to the service carrying one flag,
 * AllowLoopbackWhenAccountAssociated, set by the constructor and serialized under key 0.
 */
namespace Obvilin.Service.Shared
{
    [MessagePack.MessagePackObject]
    public class BlipChangeAllowLoopbackMessageToService : BlipMessageToService
    {
        public BlipChangeAllowLoopbackMessageToService(bool allowLoopbackWhenAccountAssociated)
        {
            AllowLoopbackWhenAccountAssociated = allowLoopbackWhenAccountAssociated;
        }

        [MessagePack.Key(0)]
        public bool AllowLoopbackWhenAccountAssociated { get; }
    }
}
