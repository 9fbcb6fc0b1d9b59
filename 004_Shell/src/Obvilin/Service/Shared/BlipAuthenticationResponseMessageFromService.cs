/*
 * Immutable MessagePack message from the service reporting whether authentication succeeded, an
 * optional access level and an invalidation flag.
 */
namespace Obvilin.Service.Shared
{
    [MessagePack.MessagePackObject]
    public class BlipAuthenticationResponseMessageFromService : BlipMessageFromService
    {
        public BlipAuthenticationResponseMessageFromService(bool authenticated, AccessLevel? activePermission, bool invalidated)
        {
            Authenticated = authenticated;
            ActivePermission = activePermission;
            Invalidated = invalidated;
        }

        [MessagePack.Key(0)]
        public bool Authenticated { get; }

        /// <summary>
        /// Nullable, so the message can carry no access level at all; it serializes as nil when
        /// absent.
        /// </summary>
        [MessagePack.Key(1)]
        public AccessLevel? ActivePermission { get; }

        [MessagePack.Key(2)]
        public bool Invalidated { get; }
    }
}
