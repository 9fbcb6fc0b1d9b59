/*
 * Relay message that bundles one wrapper of each section kind (basic, license, locale, ban and
 * providers) as MessagePack members 0 to 4. Each property has its concrete wrapper type, and a
 * section left unset stays null.
 */
using MsgPack.Serialization;

namespace Obvilin.RemoteStatus.Common.Communication
{
    [RelayEnum]
    public class RemoteStatusRelaySectionedStatusWrapper : RemoteStatusRelayMessage
    {
        #region Constructor

        public RemoteStatusRelaySectionedStatusWrapper()
        {
        }

        #endregion

        #region RemoteStatusRelaySectionedStatusWrapper Members

        [MessagePackMember(0)]
        public RemoteStatusRelayBasicSectionWrapper BasicSection { get; set; }

        [MessagePackMember(1)]
        public RemoteStatusRelayLicenseSectionWrapper LicenseSection { get; set; }

        [MessagePackMember(2)]
        public RemoteStatusRelayLocaleSectionWrapper LocaleSection { get; set; }

        [MessagePackMember(3)]
        public RemoteStatusRelayBanSectionWrapper BanSection { get; set; }

        [MessagePackMember(4)]
        public RemoteStatusRelayProvidersSectionWrapper ProvidersSection { get; set; }

        #endregion
    }
}
