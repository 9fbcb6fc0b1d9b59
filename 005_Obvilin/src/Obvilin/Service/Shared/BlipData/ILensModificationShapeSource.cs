/*
 * Supplies the shape value that ILensPropShape.SetCurrentValue reads.
 */
namespace Obvilin.Service.Shared.BlipData
{
  public interface ILensModificationShapeSource<TShape>
  {
    TShape GetValue();
  }
}
