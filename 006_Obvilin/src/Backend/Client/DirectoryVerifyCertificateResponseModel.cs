/*
 * Verification result carrying a nullable node ID at key 0; null is a valid value and is
 * serialized as MessagePack nil.
 */
using MessagePack;
using Obvilin.RelayCommunicationCommon;
using System;

namespace Obvilin.Backend.Client
{
    [MessagePackObject(keyAsPropertyName: false)]
    public class DirectoryVerifyCertificateResponseModel : IMessagePackModelObject
    {
        public DirectoryVerifyCertificateResponseModel(Guid? nodeID)
        {
            this.NodeID = nodeID;
        }

        [Key(0)]
        public Guid? NodeID { get; }
    }
}
