/*
 * Abstract base for the status sections exchanged over the relay, stored polymorphically with tags
 * L, O, B and 0 for the license, locale, ban and basic sections. Every section carries a UTC
 * update time and an entity tag as members 0 and 1, so subclasses number their own members from 2.
 */
using MsgPack.Serialization;
using System;

namespace Obvilin.RemoteStatus.Common.Communication
{
    [RelayEnum]
    [MessagePackKnownType("L", typeof(RemoteStatusRelayLicenseSectionWrapper))]
    [MessagePackKnownType("O", typeof(RemoteStatusRelayLocaleSectionWrapper))]
    [MessagePackKnownType("B", typeof(RemoteStatusRelayBanSectionWrapper))]
    [MessagePackKnownType("0", typeof(RemoteStatusRelayBasicSectionWrapper))]
    public abstract class RemoteStatusRelaySectionWrapper : RelayBanInfoBase, IRemoteStatusRelayEntityTagging
    {
        #region Constructor

        protected RemoteStatusRelaySectionWrapper()
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Stubbing contract: ShouldBeStubbed says whether the section needs a stub, IsStubbed
        /// whether it already is one, and Stub returns the stubbed form. The license and locale
        /// sections return false, false and themselves.
        /// </summary>
        public abstract bool ShouldBeStubbed();

        public abstract bool IsStubbed();

        public abstract RemoteStatusRelaySectionWrapper Stub();

        #endregion

        #region RemoteStatusRelaySectionWrapper Members

        [MessagePackMember(0)]
        public DateTime LastUpdatedUtc { get; set; }

        [MessagePackMember(1)]
        public int EntityTag { get; set; }

        #endregion
    }
}
