/*
 * Typed view of one nullable boolean property in its group: read, set from a source, or reset.
 */
namespace Obvilin.Service.Shared.BlipData
{
  public interface ILensPropBool<TContainingGroup>
  {
    TContainingGroup Group { get; }
    string PropName { get; }
    bool? GetCurrentValue();
    void SetCurrentValue(ILensModificationBoolSource source);
    void ResetValue();
  }
}
