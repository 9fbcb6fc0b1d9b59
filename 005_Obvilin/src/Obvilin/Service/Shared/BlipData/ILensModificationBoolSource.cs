/*
 * Supplies the nullable boolean that ILensPropBool.SetCurrentValue reads.
 */
namespace Obvilin.Service.Shared.BlipData
{
  public interface ILensModificationBoolSource
  {
    bool? GetValue();
  }
}
