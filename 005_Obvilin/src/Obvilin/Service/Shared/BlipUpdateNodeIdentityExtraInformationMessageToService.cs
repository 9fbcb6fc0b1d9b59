/*
 * Carries three free-form strings, a node's nickname, color and notes, to the service at
 * MessagePack keys 0 to 2 in that order.
 */
using MessagePack;

namespace Obvilin.Service.Shared
{
    [MessagePackObject]
    public class BlipUpdateNodeIdentityExtraInformationMessageToService : BlipMessageToService
    {
        public BlipUpdateNodeIdentityExtraInformationMessageToService(string nickname, string color, string notes) : base()
        {
            Nickname = nickname;
            Color = color;
            Notes = notes;
        }

        [Key(0)]
        public string Nickname { get; }

        [Key(1)]
        public string Color { get; }

        [Key(2)]
        public string Notes { get; }
    }
}
