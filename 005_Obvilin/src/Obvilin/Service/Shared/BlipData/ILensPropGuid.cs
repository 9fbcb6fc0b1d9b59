/*
 * Typed view of one nullable Guid property in its containing group: read, set from a source, or
 * reset.
 */
using System;

namespace Obvilin.Service.Shared.BlipData
{
  public interface ILensPropGuid<TContainingGroup>
  {
    TContainingGroup Group { get; }
    string PropName { get; }
    Guid? GetCurrentValue();
    void SetCurrentValue(ILensModificationGuidSource source);
    void ResetValue();
  }
}
