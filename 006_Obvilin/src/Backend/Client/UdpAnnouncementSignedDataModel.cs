using System;
using System.Diagnostics.CodeAnalysis;

using Obvilin.RelayCommunicationCommon;
using static Obvilin.RelayCommunicationCommon.Conventions;

using Newtonsoft.Json;
using NodaTime;
using NodaTime.TimeZones;
using Sodium;

using MessagePack;

namespace Obvilin.Backend.Client
{
    /// <summary>
    /// Signed payload of a local-network node announcement. The Key indices fix the MessagePack
    /// array order. Existing signatures cover these bytes, so renumbering or reordering keys breaks
    /// verification between versions.
    /// </summary>
    [MessagePackObject]
    public class UdpAnnouncementSignedDataModel : ISignedDataModel
    {
        /// <summary>
        /// All values are stored as given. Nothing is validated, so null strings and out-of-range
        /// enum values pass through to serialization.
        /// </summary>
        public UdpAnnouncementSignedDataModel(
            Guid nodeID,
            string thumbprint,
            int timestampSecondsSince2020,
            Guid? linkedAccountID,
            Guid? linkedLicenseGroupID,
            string machineName,
            string nodeName,
            string obvilinVersion,
            ObvilinPlatformType platformType,
            ObvilinPlatformArchitecture platformArchitecture,
            string platformVersion,
            string runningPlatformVariant,
            ushort blipPort,
            ushort? blipLoopbackPort)
        {
            NodeID = nodeID;
            Thumbprint = thumbprint;
            TimestampSecondsSince2020 = timestampSecondsSince2020;
            LinkedAccountID = linkedAccountID;
            LinkedLicenseGroupID = linkedLicenseGroupID;
            MachineName = machineName;
            NodeName = nodeName;
            ObvilinVersion = obvilinVersion;
            PlatformType = platformType;
            PlatformArchitecture = platformArchitecture;
            PlatformVersion = platformVersion;
            RunningPlatformVariant = runningPlatformVariant;
            BlipPort = blipPort;
            BlipLoopbackPort = blipLoopbackPort;
        }

        [Key(0)]
        public Guid NodeID { get; }

        [Key(1)]
        public string Thumbprint { get; }

        /// <summary>
        /// A signed 32-bit count of seconds rather than a date type, which keeps the signed bytes
        /// compact and independent of time-zone handling.
        /// </summary>
        [Key(2)]
        public int TimestampSecondsSince2020 { get; }

        /// <summary>
        /// Null when the node is not linked to an account. Consumers must handle the missing value.
        /// </summary>
        [Key(3)]
        public Guid? LinkedAccountID { get; }

        /// <summary>
        /// Null when no license group is linked. The announcement crypto then falls back to a fixed
        /// substitute group ID.
        /// </summary>
        [Key(4)]
        public Guid? LinkedLicenseGroupID { get; }

        [Key(5)]
        public string MachineName { get; }

        [Key(6)]
        public string NodeName { get; }

        [Key(7)]
        public string ObvilinVersion { get; }

        [Key(8)]
        public ObvilinPlatformType PlatformType { get; }

        [Key(9)]
        public ObvilinPlatformArchitecture PlatformArchitecture { get; }

        [Key(10)]
        public string PlatformVersion { get; }

        [Key(11)]
        public string RunningPlatformVariant { get; }

        /// <summary>
        /// ushort keeps the port within 0..65535. A zero value is not rejected here.
        /// </summary>
        [Key(12)]
        public ushort BlipPort { get; }

        /// <summary>
        /// Null means no loopback port is announced, as distinct from port 0.
        /// </summary>
        [Key(13)]
        public ushort? BlipLoopbackPort { get; }
    }
}
