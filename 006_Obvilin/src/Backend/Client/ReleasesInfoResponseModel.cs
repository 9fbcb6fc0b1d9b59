using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

using MessagePack;
using Obvilin.RelayCommunicationCommon;

namespace Obvilin.Backend.Client
{
    /// <summary>
    /// Release listing for one channel. Key order is part of the wire format, so new fields must
    /// take new indices.
    /// </summary>
    [MessagePackObject]
    public class ReleasesInfoResponseModel : IMessagePackModelObject
    {
        /// <summary>
        /// The list reference is stored as given, not copied. A null or empty list is passed
        /// through unchanged.
        /// </summary>
        public ReleasesInfoResponseModel(
            string channel,
            IReadOnlyList<ReleaseInfoModel> releases)
        {
            Channel = channel;
            Releases = releases;
        }

        [Key(0)]
        public string Channel { get; }

        [Key(1)]
        public IReadOnlyList<ReleaseInfoModel> Releases { get; }
    }


    /// <summary>
    /// The digest strings are carried as text exactly as the server sends them. Any of them may be
    /// null, and no format or length is checked.
    /// </summary>
    [MessagePackObject]
    public class ReleaseInfoHashesModel
    {
        public ReleaseInfoHashesModel(
            string sha1,
            string sha256,
            string md5,
            string crc32)
        {
            SHA1 = sha1;
            SHA256 = sha256;
            MD5 = md5;
            CRC32 = crc32;
        }

        [Key(0)]
        public string SHA1 { get; }

        [Key(1)]
        public string SHA256 { get; }

        [Key(2)]
        public string MD5 { get; }

        [Key(3)]
        public string CRC32 { get; }
    }

    /// <summary>
    /// Describes one downloadable package. Keys 11 and 12 were appended after the others, so older
    /// payloads without them deserialize with those fields null.
    /// </summary>
    [MessagePackObject]
    public class ReleaseInfoModel : IMessagePackModelObject
    {
        /// <summary>
        /// The last two parameters default to null, so callers that predate them still compile.
        /// </summary>
        public ReleaseInfoModel(
            string product,
            string version,
            string packageType,
            ObvilinPlatformType platformType,
            ObvilinPlatformArchitecture platformArchitecture,
            string minimumPlatformVersion,
            string maximumPlatformVersion,
            string variant,
            DateTime released,
            string releaseID,
            ReleaseInfoHashesModel hashes,
            string platformDistributor = null,
            string platformRelease = null)
        {
            Product = product;
            Version = version;
            PackageType = packageType;
            PlatformType = platformType;
            PlatformArchitecture = platformArchitecture;
            MinimumPlatformVersion = minimumPlatformVersion;
            MaximumPlatformVersion = maximumPlatformVersion;
            Variant = variant;
            Released = released;
            ReleaseID = releaseID;
            Hashes = hashes;
            PlatformDistributor = platformDistributor;
            PlatformRelease = platformRelease;
        }

        [Key(0)]
        public string Product { get; }

        [Key(1)]
        public string Version { get; }

        [Key(2)]
        public string PackageType { get; }

        [Key(3)]
        public ObvilinPlatformType PlatformType { get; }

        [Key(4)]
        public ObvilinPlatformArchitecture PlatformArchitecture { get; }

        /// <summary>
        /// The platform version bounds are opaque strings. Comparing them is left to the consumer,
        /// and either bound may be null.
        /// </summary>
        [Key(5)]
        public string MinimumPlatformVersion { get; }

        [Key(6)]
        public string MaximumPlatformVersion { get; }

        [Key(7)]
        public string Variant { get; }

        /// <summary>
        /// Stored as DateTime, so its Kind is whatever the serializer produces. Compare values with
        /// that in mind.
        /// </summary>
        [Key(8)]
        public DateTime Released { get; }

        [Key(9)]
        public string ReleaseID { get; }

        [Key(10)]
        public ReleaseInfoHashesModel Hashes { get; }

        [Key(11)]
        public string PlatformDistributor { get; }

        [Key(12)]
        public string PlatformRelease { get; }
    }
}
