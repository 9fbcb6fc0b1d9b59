/*
 * Supplies the nullable DateTime that ILensPropDateTimeUTC.SetCurrentValue reads as input.
 */
using System;

namespace Obvilin.Service.Shared.BlipData
{
  public interface ILensModificationDateTimeUTCSource
  {
    DateTime? GetValue();
  }
}
