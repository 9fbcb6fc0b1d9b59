/*
 * Wraps an incremental data update with the Guid of its connection. MessagePack serialises it as a
 * two-element array, with the update at key 0 and the connection id at key 1.
 */
using MessagePack;
using System;

namespace Obvilin.Service.Shared
{
    [MessagePackObject]
    public class BlipUpdateDataIncrementalMessageFromService : BlipMessageFromService
    {
        public BlipUpdateDataIncrementalMessageFromService(BlipData.BlipDataIncrementalUpdateMessage incrementalUpdateMessage, Guid connectionID) : base()
        {
            IncrementalUpdateMessage = incrementalUpdateMessage;
            ConnectionID = connectionID;
        }

        [Key(0)]
        public BlipData.BlipDataIncrementalUpdateMessage IncrementalUpdateMessage { get; }

        [Key(1)]
        public Guid ConnectionID { get; }
    }
}
