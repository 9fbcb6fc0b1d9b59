/*
 * Payload of a renewal request: the node ID and the thumbprint of its current certificate as a
 * string, at keys 0 and 1.
 */
using MessagePack;
using Obvilin.RelayCommunicationCommon;
using System;

namespace Obvilin.Backend.Client
{
    [MessagePackObject(keyAsPropertyName: false)]
    public class DirectoryRenewCertificateSignedDataRequestModel : ISignedDataModel
    {
        public DirectoryRenewCertificateSignedDataRequestModel(Guid nodeID, string currentCertificateThumbprint)
        {
            this.NodeID = nodeID;
            this.CurrentCertificateThumbprint = currentCertificateThumbprint;
        }

        [Key(0)]
        public Guid NodeID { get; }


        /// <summary>
        /// A plain string; no format is enforced here.
        /// </summary>
        [Key(1)]
        public string CurrentCertificateThumbprint { get; }
    }
}
