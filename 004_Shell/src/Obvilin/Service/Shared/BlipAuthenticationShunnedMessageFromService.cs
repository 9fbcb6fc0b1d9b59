/*
 * Immutable MessagePack message from the service with two flags, ByRequest and Invalidated,
 * serialized under keys 0 and 1 in constructor order.
 */
namespace Obvilin.Service.Shared
{
    [MessagePack.MessagePackObject]
    public class BlipAuthenticationShunnedMessageFromService : BlipMessageFromService
    {
        public BlipAuthenticationShunnedMessageFromService(bool byRequest, bool invalidated)
        {
            ByRequest = byRequest;
            Invalidated = invalidated;
        }

        [MessagePack.Key(0)]
        public bool ByRequest { get; }

        [MessagePack.Key(1)]
        public bool Invalidated { get; }
    }
}
