/*
 * Envelope holding one relay message as its only serialized member, at index 0.
 */
using MsgPack.Serialization;

namespace Obvilin.RemoteStatus.Common.Communication
{
    [RelayEnum]
    public class RemoteStatusRelayMessageFrame
    {
        #region Constructor

        public RemoteStatusRelayMessageFrame()
        {
        }

        #endregion

        #region RemoteStatusRelayMessageFrame Members

        /// <summary>
        /// May be null; nothing here checks it.
        /// </summary>
        [MessagePackMember(0)]
        public RemoteStatusRelayMessage Data { get; set; }

        #endregion
    }
}
