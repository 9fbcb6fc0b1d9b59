/*
 * Response to a license check: a success flag, the signed DirectoryCheckNodeLicenseReplyModel and
 * a check-token discrepancy flag, at keys 0, 1 and 2.
 */
using MessagePack;
using System.Reactive;
using Obvilin.RelayCommunicationCommon;

namespace Obvilin.Backend.Client
{
    [MessagePackObject(keyAsPropertyName: false)]
    public class DirectoryCheckNodeLicenseResponseModel : IMessagePackModelObject
    {
        public DirectoryCheckNodeLicenseResponseModel(bool success, DirectoryCheckNodeLicenseReplyModel reply, bool checkTokenDiscrepancy)
        {
            this.Success = success;
            this.Reply = reply;
            this.CheckTokenDiscrepancy = checkTokenDiscrepancy;
        }

        [Key(0)]
        public bool Success { get; }


        /// <summary>
        /// The nested envelope is serialized in place as its own three-element array.
        /// </summary>
        [Key(1)]
        public DirectoryCheckNodeLicenseReplyModel Reply { get; }


        /// <summary>
        /// Only a flag; the response carries no further detail of the discrepancy.
        /// </summary>
        [Key(2)]
        public bool CheckTokenDiscrepancy { get; }
    }
}
