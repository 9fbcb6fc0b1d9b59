using System.Diagnostics.CodeAnalysis;

using MessagePack;
using Obvilin.RelayCommunicationCommon;

namespace Obvilin.Backend.Client
{
    /// <summary>
    /// Envelope for a signed logout. SignedData holds the serialized signed-data model named in the
    /// generic interface, and Signature must match exactly those bytes under PublicKey.
    /// </summary>
    [MessagePackObject]
    public class DirectoryAccountConsoleLogoutRequestModel : IMessagePackModelObject, IMessagePackSignedContents<DirectoryAccountConsoleLogoutSignedDataRequestModel>
    {
        public DirectoryAccountConsoleLogoutRequestModel(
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
