/*
 * Signed payload of a license-check request: node ID, check token, two nonces and a version
 * report. Keys 2 and 3 share their names with the GeneratedNonce returned by
 * DirectoryClaimActivityTokenNonceResponseModel and the ContributedNonce sent in
 * DirectoryClaimActivityTokenNonceRequestModel.
 */
using MessagePack;
using Obvilin.RelayCommunicationCommon;
using System;

namespace Obvilin.Backend.Client
{
    [MessagePackObject(keyAsPropertyName: false)]
    public class DirectoryCheckNodeLicenseSignedDataRequestModel : ISignedDataModel
    {
        public DirectoryCheckNodeLicenseSignedDataRequestModel(Guid nodeID, byte[] checkToken, byte[] generatedNonce, byte[] contributedNonce, DirectoryNodeVersionReportInfo directoryNodeVersionReportInfo)
        {
            this.NodeID = nodeID;
            this.CheckToken = checkToken;
            this.GeneratedNonce = generatedNonce;
            this.ContributedNonce = contributedNonce;
            this.DirectoryNodeVersionReportInfo = directoryNodeVersionReportInfo;
        }

        [Key(0)]
        public Guid NodeID { get; }


        [Key(1)]
        public byte[] CheckToken { get; }


        [Key(2)]
        public byte[] GeneratedNonce { get; }


        [Key(3)]
        public byte[] ContributedNonce { get; }


        /// <summary>
        /// The nested report is written as an eleven-element array inside this one.
        /// </summary>
        [Key(4)]
        public DirectoryNodeVersionReportInfo DirectoryNodeVersionReportInfo { get; }
    }
}
