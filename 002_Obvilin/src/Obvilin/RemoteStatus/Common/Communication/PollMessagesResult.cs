/*
 * Carries the relayed messages returned by one poll, packed with MessagePack under the member name
 * "msgs".
 */
using MsgPack.Serialization;

namespace Obvilin.RemoteStatus.Common.Communication
{
    public class PollMessagesResult
    {
        /// <summary>
        /// One shared instance, so assigning Messages on it changes the result that every caller of
        /// None sees.
        /// </summary>
        public static PollMessagesResult None => _none;

        private static readonly PollMessagesResult _none = new PollMessagesResult
        {
            Messages = new RelayedMessage[0]
        };

        [MessagePackMember(0, Name = "msgs")]
        public RelayedMessage[] Messages
        {
            get;
            set;
        }
    }
}
