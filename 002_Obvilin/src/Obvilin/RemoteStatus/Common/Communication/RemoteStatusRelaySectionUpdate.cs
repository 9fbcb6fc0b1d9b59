/*
 * Relay message that carries one updated section. The section is typed as the abstract wrapper, so
 * its subclass is recorded through the known-type tags declared on that base.
 */
using MsgPack.Serialization;
using Obvilin.RemoteStatus.Common.Communication;

namespace Obvilin.RemoteStatus.Common.Communication
{
    [RelayEnum]
    public class RemoteStatusRelaySectionUpdate : RemoteStatusRelayMessage
    {
        #region Constructor

        public RemoteStatusRelaySectionUpdate()
        {
        }

        #endregion

        #region RemoteStatusRelaySectionUpdate Members

        [MessagePackMember(0)]
        public RemoteStatusRelaySectionWrapper Section { get; set; }

        #endregion
    }
}
