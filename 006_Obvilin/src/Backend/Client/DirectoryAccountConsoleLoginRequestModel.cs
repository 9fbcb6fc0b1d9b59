using System.Diagnostics.CodeAnalysis;

using Newtonsoft.Json;
using NodaTime;
using NodaTime.TimeZones;
using Sodium;

using MessagePack;
using Obvilin.RelayCommunicationCommon;

namespace Obvilin.Backend.Client
{
    /// <summary>
    /// Signed login envelope. It has the same three-part layout as the logout envelope, but the
    /// signed bytes hold a login payload.
    /// </summary>
    [MessagePackObject]
    public class DirectoryAccountConsoleLoginRequestModel : IMessagePackModelObject, IMessagePackSignedContents<DirectoryAccountConsoleLoginSignedDataRequestModel>
    {
        public DirectoryAccountConsoleLoginRequestModel(
            byte[] publicKey,
            byte[] signedData,
            byte[] signature)
        {
            PublicKey = publicKey;
            SignedData = signedData;
            Signature = signature;
        }

        [Key(0)]
        public byte[] PublicKey { get; }

        [Key(1)]
        public byte[] SignedData { get; }

        [Key(2)]
        public byte[] Signature { get; }
    }
}
