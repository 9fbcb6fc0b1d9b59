/*
 * Typed view of one nullable DateTime property in its containing group: read, set from a source,
 * or reset.
 */
using System;

namespace Obvilin.Service.Shared.BlipData
{
  public interface ILensPropDateTimeUTC<TContainingGroup>
  {
    TContainingGroup Group { get; }
    string PropName { get; }
    DateTime? GetCurrentValue();
    void SetCurrentValue(ILensModificationDateTimeUTCSource source);
    void ResetValue();
  }
}
