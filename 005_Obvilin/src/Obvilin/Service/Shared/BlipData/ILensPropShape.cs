/*
 * Typed view of one shape-valued property in its containing group: read, set from a source, or
 * reset.
 */
namespace Obvilin.Service.Shared.BlipData
{
  public interface ILensPropShape<TContainingGroup, TShape>
  {
    TContainingGroup Group { get; }
    string PropName { get; }
    TShape GetCurrentValue();
    void SetCurrentValue(ILensModificationShapeSource<TShape> source);
    void ResetValue();
  }
}
