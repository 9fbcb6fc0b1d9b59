/*
 * Section wrapper that carries the sender's locale: a UTC offset in minutes and a time zone
 * identifier, as MessagePack members 2 and 3 after the base's members 0 and 1. Like the license
 * section, it is never stubbed.
 */
using MsgPack.Serialization;
using Obvilin.RemoteStatus.Common.Communication;

namespace Obvilin.RemoteStatus.Common.Communication
{
    [RelayEnum]
    public sealed class RemoteStatusRelayLocaleSectionWrapper : RemoteStatusRelaySectionWrapper
    {
        #region Constructor

        public RemoteStatusRelayLocaleSectionWrapper()
        {
        }

        #endregion

        #region RemoteStatusRelaySectionWrapper Members

        public override bool ShouldBeStubbed()
        {
            return false;
        }

        public override bool IsStubbed()
        {
            return false;
        }

        public override RemoteStatusRelaySectionWrapper Stub()
        {
            // Stub hands back this instance unchanged, so callers share it.
            return this;
        }

        #endregion

        #region RemoteStatusRelayLocaleSectionWrapper Members

        /// <summary>
        /// Whole minutes, so a five-and-a-half-hour offset has a magnitude of 330.
        /// </summary>
        [MessagePackMember(2)]
        public int UTCOffsetInMinutes { get; set; }

        [MessagePackMember(3)]
        public string TZTimeZoneID { get; set; }

        #endregion
    }
}
