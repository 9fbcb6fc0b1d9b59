/*
 * Pairs a data snapshot message with a connection Guid. MessagePack keys 0 and 1 fix their order
 * in the serialised array.
 */
using System;
using MessagePack;

namespace Obvilin.Service.Shared
{
    [MessagePackObject]
    public class BlipUpdateDataSnapshotMessageFromService : BlipMessageFromService
    {
        public BlipUpdateDataSnapshotMessageFromService(BlipData.BlipDataSnapshotMessage snapshotMessage, Guid connectionID) : base()
        {
            SnapshotMessage = snapshotMessage;
            ConnectionID = connectionID;
        }

        [Key(0)]
        public BlipData.BlipDataSnapshotMessage SnapshotMessage { get; }

        [Key(1)]
        public Guid ConnectionID { get; }
    }
}
