/*
 * Carries relay ban data as a MessagePack record: the time the bans were last updated, a count, an
 * entity tag, and a ban payload in the older RemoteStatusRelayBanInfoOld type. The properties only
 * store and return their backing fields, with no checks.
 */
using System;
using MsgPack.Serialization;

namespace Obvilin.RemoteStatus.Common.Communication
{
    [MessagePackRecord]
    public class RemoteStatusRelayBanInfoWrapper
    {
        private DateTime _bansLastUpdated;
        private int _count;
        private string _entityTag;
        private RemoteStatusRelayBanInfoOld _banInfo;

        public RemoteStatusRelayBanInfoWrapper()
        {
        }

        /// <summary>
        /// Indexes 0 to 3 fix each property's position in the packed array, so renumbering them
        /// breaks reading data written earlier.
        /// </summary>
        [MessagePackMember(0)]
        public DateTime BansLastUpdated
        {
            get { return _bansLastUpdated; }
            set { _bansLastUpdated = value; }
        }

        [MessagePackMember(1)]
        public int Count
        {
            get { return _count; }
            set { _count = value; }
        }

        [MessagePackMember(2)]
        public string EntityTag
        {
            get { return _entityTag; }
            set { _entityTag = value; }
        }

        [MessagePackMember(3)]
        public RemoteStatusRelayBanInfoOld BanInfo
        {
            get { return _banInfo; }
            set { _banInfo = value; }
        }
    }
}
