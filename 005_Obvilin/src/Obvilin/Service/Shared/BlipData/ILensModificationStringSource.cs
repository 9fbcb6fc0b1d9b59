/*
 * Supplies the string that ILensPropString.SetCurrentValue reads.
 */
namespace Obvilin.Service.Shared.BlipData
{
  public interface ILensModificationStringSource
  {
    string GetValue();
  }
}
