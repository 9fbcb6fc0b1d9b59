namespace Obvilin.RemoteStatus.Common.Communication {
    using MsgPack.Serialization;


    /// <summary>
    /// 'Basic' section; part of asynchronous format
    /// </summary>
    [MessagePackRecord]
    public sealed class RemoteStatusRelayBasicSectionWrapper : RemoteStatusRelaySectionWrapper {

        /// <summary>
        /// Name of the service, i.e. "Obvilin.Client"
        /// </summary>
        [MessagePackMember(2)]
        public string ServiceName { get; set; }

        /// <summary>
        /// OS version as (major.minor), e.g. "6.2"
        /// </summary>
        [MessagePackMember(3)]
        public string WindowsVersion { get; set; }

        /// <summary>
        /// True if the OS version is a Server (as opposed to a Client) version
        /// </summary>
        [MessagePackMember(4)]
        public bool WindowsVersionIsServer { get; set; }

        /// <summary>
        /// Whether OS is 32bit (x86) or 64bit (amd64)
        /// </summary>
        [MessagePackMember(5)]
        public RemoteStatusRelayMachineArchitecture MachineArchitecture { get; set; }

        /// <summary>
        /// Version number of obvilin (unbound),
        /// e.g. "3.0.9.0"
        /// </summary>
        [MessagePackMember(6)]
        public string ClientVersion { get; set; }

        /// <summary>
        /// IP Addresses
        /// </summary>
        [MessagePackMember(7)]
        public RemoteStatusRelayIPAddress[] IPAddresses { get; set; }

        /// <summary>
        /// Exportable preferences
        /// </summary>
        [MessagePackMember(8)]
        public RemoteStatusRelayExportableSettings ExportableSettings { get; set; }

        /// <summary>
        /// Additional features supported by the client, which could
        /// not be known until checking with each provider
        /// </summary>
        [MessagePackMember(9, NilImplication = NilImplication.Null)]
        public string[] AdditionalSupportedFeatures { get; set; }


        /// <summary>
        /// Always false, so the generic stubbing logic keeps this section in full instead of
        /// replacing it.
        /// </summary>
        public override bool ShouldBeStubbed() {
            return false;
        }

        /// <summary>
        /// An instance of this type is never a stub, because Stub below returns the full object.
        /// </summary>
        public override bool IsStubbed() {
            return false;
        }
        /// <summary>
        /// Returns this same instance unchanged, so a stubbed basic section still carries all of
        /// its data.
        /// </summary>
        public override RemoteStatusRelaySectionWrapper Stub() {
            // may not make sense, but it will be referenced in
            // generic Stubber
            return this;
        }
    }


    //-------- INFO ---------------

    /// <summary>
    /// One setting that may be returned when queried
    /// </summary>
    [MessagePackRecord]
    public class RemoteStatusRelayExportableSetting {
        /// <summary>
        /// Member indices fix the wire layout, so renumbering or reordering them breaks reading of
        /// messages already in that layout.
        /// </summary>
        [MessagePackMember(0)]
        public string Key { get; set; }

        [MessagePackMember(1)]
        public string Label { get; set; }
    }

    /// <summary>
    /// One group of settings that may be returned when queried
    /// </summary>
    [MessagePackRecord]
    public class RemoteStatusRelayExportableSettingGroup {
        /// <summary>
        /// Same index scheme as a single setting, with the group's settings added at index 2.
        /// </summary>
        [MessagePackMember(0)]
        public string Key { get; set; }

        [MessagePackMember(1)]
        public string Label { get; set; }

        [MessagePackMember(2)]
        public RemoteStatusRelayExportableSetting[] Settings { get; set; }
    }

}
