namespace Obvilin.Service.Shared.BlipData
{
  /// <summary>
  /// Typed view of one string property on a group.
  /// </summary>
  public interface ILensPropString<TContainingGroup>
  {
    TContainingGroup Group { get; }
    string PropName { get; }
    string GetCurrentValue();
    void SetCurrentValue(ILensModificationStringSource source);
    void ResetValue();
  }
}
