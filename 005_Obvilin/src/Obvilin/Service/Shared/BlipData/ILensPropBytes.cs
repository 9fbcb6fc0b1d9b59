/*
 * Typed view of one byte-array property in its group: read, set from a source, or reset.
 */
namespace Obvilin.Service.Shared.BlipData
{
  public interface ILensPropBytes<TContainingGroup>
  {
    TContainingGroup Group { get; }
    string PropName { get; }
    byte[] GetCurrentValue();
    void SetCurrentValue(ILensModificationBytesSource source);
    void ResetValue();
  }
}
