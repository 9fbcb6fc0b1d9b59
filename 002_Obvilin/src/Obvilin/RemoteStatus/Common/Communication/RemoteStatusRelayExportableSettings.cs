/*
 * Carries a list of exportable setting groups as a MessagePack message whose only serialized
 * member, at index 0, is the group array.
 */
using MsgPack.Serialization;

namespace Obvilin.RemoteStatus.Common.Communication
{
    [RelayEnum]
    public class RemoteStatusRelayExportableSettings
    {
        #region Constructor

        public RemoteStatusRelayExportableSettings()
        {
        }

        #endregion

        #region RemoteStatusRelayExportableSettings Members

        /// <summary>
        /// Groups can be null, because the constructor leaves the property unset.
        /// </summary>
        [MessagePackMember(0)]
        public RemoteStatusRelayExportableSettingGroup[] Groups { get; set; }

        #endregion
    }
}
