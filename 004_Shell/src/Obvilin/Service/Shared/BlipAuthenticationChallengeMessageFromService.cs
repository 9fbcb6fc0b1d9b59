/*
 * Immutable MessagePack message from the service holding a challenge token and a hint string, both
 * set once by the constructor.
 */
namespace Obvilin.Service.Shared
{
    [MessagePack.MessagePackObject]
    public class BlipAuthenticationChallengeMessageFromService : BlipMessageFromService
    {
        public BlipAuthenticationChallengeMessageFromService(string challengeToken, string responseInstructionHint)
        {
            ChallengeToken = challengeToken;
            ResponseInstructionHint = responseInstructionHint;
        }

        /// <summary>
        /// Keys 0 and 1 fix each property's position in the serialized array.
        /// </summary>
        [MessagePack.Key(0)]
        public string ChallengeToken { get; }

        [MessagePack.Key(1)]
        public string ResponseInstructionHint { get; }
    }
}
