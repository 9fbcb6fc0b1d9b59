/*
 * Wraps an ordered list of property and collection changes as the incremental member of the
 * BlipDataMessage union, serialized under key 0.
 */
namespace Obvilin.Service.Shared.BlipData
{
  using MessagePack;
  using System.Collections.Generic;

  [MessagePackObject]
  public class BlipDataIncrementalUpdateMessage : BlipDataMessage
  {
    public BlipDataIncrementalUpdateMessage(IReadOnlyList<BlipDataIncrementalChange> changes)
    {
      this.Changes = changes;
    }

    [Key(0)]
    public IReadOnlyList<BlipDataIncrementalChange> Changes { get; }
  }
}
