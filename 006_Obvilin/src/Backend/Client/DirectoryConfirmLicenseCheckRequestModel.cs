/*
 * Request carrying only a ReplyID Guid, which has the same name and type as key 8 of
 * DirectoryCheckNodeLicenseSignedDataReplyModel.
 */
using MessagePack;
using System;
using System.Reactive;
using Obvilin.RelayCommunicationCommon;

namespace Obvilin.Backend.Client
{
    [MessagePackObject(keyAsPropertyName: false)]
    public class DirectoryConfirmLicenseCheckRequestModel : IMessagePackModelObject
    {
        public DirectoryConfirmLicenseCheckRequestModel(Guid replyID)
        {
            this.ReplyID = replyID;
        }

        [Key(0)]
        public Guid ReplyID { get; }
    }
}
