/*
 * Typed view of one nullable long property in its group: read, set from a source, or reset.
 */
namespace Obvilin.Service.Shared.BlipData
{
  public interface ILensPropLong<TContainingGroup>
  {
    TContainingGroup Group { get; }
    string PropName { get; }
    long? GetCurrentValue();
    void SetCurrentValue(ILensModificationLongSource source);
    void ResetValue();
  }
}
