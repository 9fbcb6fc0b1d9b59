/*
 * Reports upgrade download progress from the service: a release id, a byte count, and an optional
 * total and fractional progress.
 */
using MessagePack;

namespace Obvilin.Service.Shared
{
    [MessagePackObject]
    public class BlipUpgradeDownloadProgressResponseMessageFromService : BlipMessageFromService
    {
        /// <summary>
        /// TotalBytes and UnitProgress are nullable, so either can be left out. DownloadedBytes is
        /// an int and cannot exceed int.MaxValue, 2,147,483,647.
        /// </summary>
        public BlipUpgradeDownloadProgressResponseMessageFromService(string releaseID, int downloadedBytes, int? totalBytes, double? unitProgress) : base()
        {
            ReleaseID = releaseID;
            DownloadedBytes = downloadedBytes;
            TotalBytes = totalBytes;
            UnitProgress = unitProgress;
        }

        [Key(0)]
        public string ReleaseID { get; }

        [Key(1)]
        public int DownloadedBytes { get; }

        [Key(2)]
        public int? TotalBytes { get; }

        [Key(3)]
        public double? UnitProgress { get; }
    }
}
