/*
 * Request carrying a single contributed nonce as a one-element MessagePack array; the array is
 * stored as given.
 */
using MessagePack;
using System.Reactive;
using Obvilin.RelayCommunicationCommon;

namespace Obvilin.Backend.Client
{
    [MessagePackObject(keyAsPropertyName: false)]
    public class DirectoryClaimActivityTokenNonceRequestModel : IMessagePackModelObject
    {
        public DirectoryClaimActivityTokenNonceRequestModel(byte[] contributedNonce)
        {
            this.ContributedNonce = contributedNonce;
        }

        [Key(0)]
        public byte[] ContributedNonce { get; }
    }
}
