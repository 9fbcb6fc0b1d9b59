/*
 * Top-level MessagePack union for messages: tag 0 is a snapshot, and tag 1 is an incremental
 * update.
 */
namespace Obvilin.Service.Shared.BlipData
{
  using MessagePack;

  [MessagePackObject]
  [Union(0, typeof(BlipDataSnapshotMessage))]
  [Union(1, typeof(BlipDataIncrementalUpdateMessage))]
  public abstract class BlipDataMessage
  {
  }
}
