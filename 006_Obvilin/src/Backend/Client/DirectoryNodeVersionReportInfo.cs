/*
 * Version and platform report made of eleven strings. Keys 0 to 3 describe the product's name,
 * version, architecture and variant. Keys 4 to 10 describe the platform's architecture, type,
 * version, distributor, release, codename and variant. It is embedded at key 4 of
 * DirectoryCheckNodeLicenseSignedDataRequestModel and at key 1 of
 * ReleasesReleaseCheckVersionReportSignedDataRequestModel. Unlike the other models it implements
 * no interface.
 */
using MessagePack;

namespace Obvilin.Backend.Client
{
    [MessagePackObject(keyAsPropertyName: false)]
    public class DirectoryNodeVersionReportInfo
    {
        /// <summary>
        /// Every parameter is a positional string, so swapping two arguments still compiles but
        /// stores the values under the wrong keys.
        /// </summary>
        public DirectoryNodeVersionReportInfo(string productName, string productVersion, string productArchitecture, string productVariant, string platformArchitecture, string platformType, string platformVersion, string platformDistributor, string platformRelease, string platformCodename, string platformVariant)
        {
            this.ProductName = productName;
            this.ProductVersion = productVersion;
            this.ProductArchitecture = productArchitecture;
            this.ProductVariant = productVariant;
            this.PlatformArchitecture = platformArchitecture;
            this.PlatformType = platformType;
            this.PlatformVersion = platformVersion;
            this.PlatformDistributor = platformDistributor;
            this.PlatformRelease = platformRelease;
            this.PlatformCodename = platformCodename;
            this.PlatformVariant = platformVariant;
        }

        [Key(0)]
        public string ProductName { get; }


        [Key(1)]
        public string ProductVersion { get; }


        [Key(2)]
        public string ProductArchitecture { get; }


        [Key(3)]
        public string ProductVariant { get; }


        /// <summary>
        /// From this key on, the values describe the platform rather than the product.
        /// </summary>
        [Key(4)]
        public string PlatformArchitecture { get; }


        [Key(5)]
        public string PlatformType { get; }


        [Key(6)]
        public string PlatformVersion { get; }


        [Key(7)]
        public string PlatformDistributor { get; }


        [Key(8)]
        public string PlatformRelease { get; }


        [Key(9)]
        public string PlatformCodename { get; }


        [Key(10)]
        public string PlatformVariant { get; }
    }
}
