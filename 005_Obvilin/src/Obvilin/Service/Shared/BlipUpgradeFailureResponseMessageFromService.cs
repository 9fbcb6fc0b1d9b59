/*
 * Reports an upgrade failure from the service as a prepared-release string, a failure-code string
 * and an optional upgrade Guid that may be null.
 */
using MessagePack;
using System;

namespace Obvilin.Service.Shared
{
    [MessagePackObject]
    public class BlipUpgradeFailureResponseMessageFromService : BlipMessageFromService
    {
        public BlipUpgradeFailureResponseMessageFromService(string preparedRelease, string failureCode, Guid? upgradeID) : base()
        {
            PreparedRelease = preparedRelease;
            FailureCode = failureCode;
            UpgradeID = upgradeID;
        }

        [Key(0)]
        public string PreparedRelease { get; }

        [Key(1)]
        public string FailureCode { get; }

        [Key(2)]
        public Guid? UpgradeID { get; }
    }
}
