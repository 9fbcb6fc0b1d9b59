namespace Obvilin.RemoteStatus.Common.Communication {
    using MsgPack.Serialization;


    /// <summary>
    /// Part of async format; not used in seamless response
    /// </summary>
    [MessagePackRecord]
    public sealed class RemoteStatusRelayProvidersSectionWrapper : RemoteStatusRelaySectionWrapper {

        /// <summary>
        /// Number of Providers
        /// </summary>
        [MessagePackMember(2)]
        public int Count { get; set; }

        /// <summary>
        /// All relevant Provider information
        /// </summary>
        [MessagePackMember(3)]
        public RemoteStatusRelayProviderInfo[] ProvidersInfo { get; set; }


        /// <summary>
        /// Never stubbed, so the full provider list is always sent; Count is set apart from the
        /// array length.
        /// </summary>
        public override bool ShouldBeStubbed() {
            return false;
        }

        public override bool IsStubbed() {
            return false;
        }
        /// <summary>
        /// Returns this same instance, so stubbing leaves the list unchanged.
        /// </summary>
        public override RemoteStatusRelaySectionWrapper Stub() {
            // may not make sense, but it will be referenced in
            // generic Stubber
            return this;
        }
    }
}
