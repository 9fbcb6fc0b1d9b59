/*
 * Kinds of change to keyed entries: RemoveAll, Replace, Set, and Remove.
 */
namespace Obvilin.Service.Shared.BlipData
{
  public enum BlipKeyChangeType
  {
    RemoveAll,
    Replace,
    Set,
    Remove
  }
}
