/*
 * Status result that holds only a UTC offset in whole minutes, as MessagePack member 0. A two-hour
 * offset has a magnitude of 120.
 */
using MsgPack.Serialization;

namespace Obvilin.RemoteStatus.Common.Communication
{
    [RelayEnum]
    public class RemoteStatusRelayStatusResultV2
    {
        #region Constructor

        public RemoteStatusRelayStatusResultV2()
        {
        }

        #endregion

        #region RemoteStatusRelayStatusResultV2 Members

        [MessagePackMember(0)]
        public int UTCOffsetInMinutes { get; set; }

        #endregion
    }
}
