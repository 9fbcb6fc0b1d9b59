using System.Diagnostics.CodeAnalysis;

using MessagePack;
using Obvilin.RelayCommunicationCommon;

namespace Obvilin.Backend.Client
{
    /// <summary>
    /// StatusID and StoreSecret are only meaningful when Success is true. Callers should not read
    /// them otherwise.
    /// </summary>
    [MessagePackObject]
    public class UpgradeStatusClaimIDResponseModel : IMessagePackModelObject
    {
        public UpgradeStatusClaimIDResponseModel(bool success, string statusID, string storeSecret)
        {
            Success = success;
            StatusID = statusID;
            StoreSecret = storeSecret;
        }

        [Key(0)]
        public bool Success { get; }

        [Key(1)]
        public string StatusID { get; }

        /// <summary>
        /// Later status updates must present this value, so keep it for the lifetime of the status
        /// slot.
        /// </summary>
        [Key(2)]
        public string StoreSecret { get; }
    }
}
