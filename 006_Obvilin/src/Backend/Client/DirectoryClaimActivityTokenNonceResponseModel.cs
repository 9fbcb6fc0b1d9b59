/*
 * Reply carrying one generated nonce, written as a one-element MessagePack array; the byte array
 * reference is kept as passed in.
 */
using MessagePack;
using System.Reactive;
using Obvilin.RelayCommunicationCommon;

namespace Obvilin.Backend.Client
{
    [MessagePackObject(keyAsPropertyName: false)]
    public class DirectoryClaimActivityTokenNonceResponseModel : IMessagePackModelObject
    {
        public DirectoryClaimActivityTokenNonceResponseModel(byte[] generatedNonce)
        {
            this.GeneratedNonce = generatedNonce;
        }

        [Key(0)]
        public byte[] GeneratedNonce { get; }
    }
}
