namespace Obvilin.RemoteStatus.Common.Communication {
    using MsgPack.Serialization;



    /// <summary>
    /// Contains relevant properties of Client's Status
    /// </summary>
    [MessagePackRecord]
    public class RemoteStatusRelayStatusResult : RemoteStatusBaseResult {

        /// <summary>
        /// Name of the service, i.e. "Obvilin.Client"
        /// </summary>
        [MessagePackMember(0)]
        public string ServiceName { get; set; }

        /// <summary>
        /// OS version as (major.minor), e.g. "6.2"
        /// </summary>
        [MessagePackMember(1)]
        public string WindowsVersion { get; set; }

        /// <summary>
        /// True if the OS version is a Server (as opposed to a Client) version
        /// </summary>
        [MessagePackMember(2)]
        public bool WindowsVersionIsServer { get; set; }

        /// <summary>
        /// Whether OS is 32bit (x86) or 64bit (amd64)
        /// </summary>
        [MessagePackMember(3)]
        public bool WindowsVersionIs64Bit { get; set; }

        /// <summary>
        /// Version number of obvilin (unbound),
        /// e.g. "3.0.9.0"
        /// </summary>
        [MessagePackMember(4)]
        public string ClientVersion { get; set; }

        /// <summary>
        /// IP Addresses
        /// </summary>
        [MessagePackMember(5)]
        public RemoteStatusRelayIPv4Address[] IPAddresses { get; set; }

        /// <summary>
        /// If/when a Client is temporarily banned from querying, this
        /// property will contain required information about the ban
        /// </summary>
        [MessagePackMember(6)]
        public RemoteStatusRelayBanInfoWrapper BanInfo { get; set; }

        /// <summary>
        /// Exportable preferences
        /// </summary>
        [MessagePackMember(7)]
        public RemoteStatusRelayExportableSettings ExportableSettings { get; set; }

        /// <summary>
        /// License information
        /// </summary>
        [MessagePackMember(8)]
        public RemoteStatusRelayLicenseInfo LicenseInfo { get; set; }


        //--- V2 ---

        /// <summary>
        /// The "v2 section"
        /// </summary>
        [MessagePackMember(9, NilImplication = NilImplication.Null)]
        public RemoteStatusRelayStatusResultV2 V2 { get; set; }
    }
}
