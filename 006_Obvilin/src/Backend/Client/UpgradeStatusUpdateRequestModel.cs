using System.Diagnostics.CodeAnalysis;

using MessagePack;
using Obvilin.RelayCommunicationCommon;

namespace Obvilin.Backend.Client
{
    /// <summary>
    /// Data is an opaque byte array that the server stores under the secret. The array reference is
    /// stored, not copied.
    /// </summary>
    [MessagePackObject]
    public class UpgradeStatusUpdateRequestModel : IMessagePackModelObject
    {
        public UpgradeStatusUpdateRequestModel(string storeSecret, byte[] data)
        {
            StoreSecret = storeSecret;
            Data = data;
        }

        [Key(0)]
        public string StoreSecret { get; }

        [Key(1)]
        public byte[] Data { get; }
    }
}
