/*
 * Payload of the version report: the node ID at key 0 and a nested DirectoryNodeVersionReportInfo
 * at key 1, written as its own eleven-element array.
 */
using MessagePack;
using Obvilin.RelayCommunicationCommon;
using System;

namespace Obvilin.Backend.Client
{
    [MessagePackObject(keyAsPropertyName: false)]
    public class ReleasesReleaseCheckVersionReportSignedDataRequestModel : ISignedDataModel
    {
        public ReleasesReleaseCheckVersionReportSignedDataRequestModel(Guid nodeID, DirectoryNodeVersionReportInfo directoryNodeVersionReportInfo)
        {
            this.NodeID = nodeID;
            this.DirectoryNodeVersionReportInfo = directoryNodeVersionReportInfo;
        }

        [Key(0)]
        public Guid NodeID { get; }


        [Key(1)]
        public DirectoryNodeVersionReportInfo DirectoryNodeVersionReportInfo { get; }
    }
}
