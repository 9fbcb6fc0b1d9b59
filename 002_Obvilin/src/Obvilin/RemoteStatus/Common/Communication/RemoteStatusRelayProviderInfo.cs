namespace Obvilin.RemoteStatus.Common.Communication {
    using MsgPack.Serialization;

    /// <summary>
    /// Parts of the Provider information; normally an IStatusProvider has more
    /// properties not returned here, e.g. those related to the DB Adapter
    /// </summary>
    [MessagePackRecord]
    public sealed class RemoteStatusRelayProviderInfo {

        /// <summary>
        /// Name of the Provider
        /// </summary>
        [MessagePackMember(0)]
        public string ProviderName { get; set; }

        /// <summary>
        /// Description of the Provider, appropriate to be displayed to
        /// human users
        /// </summary>
        [MessagePackMember(1)]
        public string FriendlyName { get; set; }

        /// <summary>
        /// true if the resulting Status object of this provider is
        /// to be combined with Statuses from other Providers,
        /// rather than displayed individually
        /// </summary>
        [MessagePackMember(2)]
        public bool IsMetaDetector { get; set; }

        /// <summary>
        /// true if this is one of the Providers
        /// '.buildin' with the Client or known to be
        /// part of the actual Client, rather
        /// than merely deployed and installed via remote settings
        /// </summary>
        [MessagePackMember(3)]
        public bool IsSystemProvided { get; set; }
    }
}
