/*
 * Section wrapper that carries license information as MessagePack member 2, after the base's
 * timestamp and entity tag. It opts out of stubbing: both stubbing checks return false, and Stub
 * returns the same instance.
 */
using MsgPack.Serialization;
using Obvilin.RemoteStatus.Common.Communication;

namespace Obvilin.RemoteStatus.Common.Communication
{
    [RelayEnum]
    public sealed class RemoteStatusRelayLicenseSectionWrapper : RemoteStatusRelaySectionWrapper
    {
        #region Constructor

        public RemoteStatusRelayLicenseSectionWrapper()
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
            // Returning this, not a copy, means changes made to the "stubbed" result also change
            // the original.
            return this;
        }

        #endregion

        #region RemoteStatusRelayLicenseSectionWrapper Members

        /// <summary>
        /// Index 2 follows the base class members at 0 and 1.
        /// </summary>
        [MessagePackMember(2)]
        public RemoteStatusRelayLicenseInfo LicenseInfo { get; set; }

        #endregion
    }
}
