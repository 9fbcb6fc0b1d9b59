/*
 * A single reported block, an IP address and its timestamp. It is sent inside the Entries list of
 * BlockReportBlocksSignedDataRequestModel as a two-element array.
 */
using MessagePack;
using Obvilin.RelayCommunicationCommon;
using System;

namespace Obvilin.Backend.Client
{
    [MessagePackObject(keyAsPropertyName: false)]
    public class BlockReportBlocksEntryModel : IMessagePackModelObject
    {
        public BlockReportBlocksEntryModel(string ipAddress, DateTime timestamp)
        {
            this.IPAddress = ipAddress;
            this.Timestamp = timestamp;
        }

        [Key(0)]
        public string IPAddress { get; }


        [Key(1)]
        public DateTime Timestamp { get; }
    }
}
