/*
 * Carries a license status string and four optional dates as a MessagePack record; members are
 * keyed by index 0 to 4, so renumbering one changes the wire layout.
 */
namespace Obvilin.RemoteStatus.Common.Communication {
    using MsgPack.Serialization;
    using System;

    /// <summary>
    /// Information about the license
    /// </summary>
    [MessagePackRecord]
    public class RemoteStatusRelayLicenseInfo {

        [MessagePackMember(0)]
        public string Status { get; set; }

        /// <summary>
        /// Each date is nullable, so a missing value is written as nil.
        /// </summary>
        [MessagePackMember(1)]
        public DateTime? LastCheckedClientUTC { get; set; }

        [MessagePackMember(2)]
        public DateTime? LastSeenServerUTC { get; set; }

        [MessagePackMember(3)]
        public DateTime? LicenseExpirationDate { get; set; }

        [MessagePackMember(4)]
        public DateTime? TokenExpiresUTC { get; set; }

    }
}
