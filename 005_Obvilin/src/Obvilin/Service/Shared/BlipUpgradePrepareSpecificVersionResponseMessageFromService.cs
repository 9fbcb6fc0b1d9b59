/*
 * Returns a release id and a bool success flag from the service, serialised at MessagePack keys 0
 * and 1.
 */
using MessagePack;

namespace Obvilin.Service.Shared
{
    [MessagePackObject]
    public class BlipUpgradePrepareSpecificVersionResponseMessageFromService : BlipMessageFromService
    {
        public BlipUpgradePrepareSpecificVersionResponseMessageFromService(string releaseID, bool success) : base()
        {
            ReleaseID = releaseID;
            Success = success;
        }

        [Key(0)]
        public string ReleaseID { get; }

        [Key(1)]
        public bool Success { get; }
    }
}
