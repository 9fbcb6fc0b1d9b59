/*
 * Relay message announcing a status result, carried as its single MessagePack member at index 0.
 */
using MsgPack.Serialization;

namespace Obvilin.RemoteStatus.Common.Communication
{
    [RelayEnum]
    public class RemoteStatusRelayStatusAnnouncement : RemoteStatusRelayMessage
    {
        #region Constructor

        public RemoteStatusRelayStatusAnnouncement()
        {
        }

        #endregion

        #region RemoteStatusRelayStatusAnnouncement Members

        [MessagePackMember(0)]
        public RemoteStatusRelayStatusResult Status { get; set; }

        #endregion
    }
}
