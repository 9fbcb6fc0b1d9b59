/*
 * Ban section of a relay status message that can be reduced to a lightweight stub keeping only its
 * metadata and count. ShouldBeStubbed decides when the ban list is large, Stub builds the reduced
 * copy, and IsStubbed recognizes one.
 */
using MsgPack.Serialization;

namespace Obvilin.RemoteStatus.Common.Communication
{
    [MessagePackRecord]
    public sealed class RemoteStatusRelayBanSectionWrapper : RemoteStatusRelaySectionWrapper
    {
        private int _count;
        private RemoteStatusRelayBanInfo _banInfo;
        
        public RemoteStatusRelayBanSectionWrapper() : base() { }

        [MessagePackMember( 2 )]
        public int Count
        {
            get { return _count; }
            set { _count = value; }
        }

        [MessagePackMember( 3 )]
        public RemoteStatusRelayBanInfo BanInfo
        {
            get { return _banInfo; }
            set { _banInfo = value; }
        }

        /// <summary>
        /// Stubbing applies only when ban info is present with at least 100 bans, so 99 bans keep
        /// the full list and 100 do not.
        /// </summary>
        public override bool ShouldBeStubbed()
        {
            return this.BanInfo != null && (this.BanInfo.Bans.Length >= 100);
        }

        /// <summary>
        /// A null BanInfo marks a stub, so any section without ban info counts as stubbed.
        /// </summary>
        public override bool IsStubbed()
        {
            return this.BanInfo == null;
        }

        /// <summary>
        /// Returns a new section, leaving this one unchanged, that copies timestamp, entity tag and
        /// count with BanInfo null, so IsStubbed on it is true.
        /// </summary>
        public override RemoteStatusRelaySectionWrapper Stub()
        {
            RemoteStatusRelayBanSectionWrapper result = new RemoteStatusRelayBanSectionWrapper();
            result.LastUpdatedUtc = this.LastUpdatedUtc;
            result.EntityTag = this.EntityTag;
            result.Count = this.Count;
            result.BanInfo = null;
            return result;
        }
    }
}
