/*
 * Holds signed bytes and their signature as a two-element MessagePack array, tied to
 * UdpAnnouncementSignedDataModel through its interface's type argument.
 */
namespace Obvilin.Backend.Client
{
    using MessagePack;
    using Obvilin.RelayCommunicationCommon;

    [MessagePackObject(false)]
    public class UdpAnnouncementModel : IMessagePackModelObject, IMessagePackSignedContents<UdpAnnouncementSignedDataModel>
    {
        [Key(0)]
        public byte[] SignedData { get; }

        [Key(1)]
        public byte[] Signature { get; }

        public UdpAnnouncementModel(byte[] signedData, byte[] signature)
        {
            SignedData = signedData;
            Signature = signature;
        }
    }
}
