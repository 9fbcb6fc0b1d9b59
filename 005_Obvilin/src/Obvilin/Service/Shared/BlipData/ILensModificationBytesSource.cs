/*
 * Supplies the byte array that ILensPropBytes.SetCurrentValue reads.
 */
namespace Obvilin.Service.Shared.BlipData
{
  public interface ILensModificationBytesSource
  {
    byte[] GetValue();
  }
}
