/*
 * Key types a keyed collection property may use: Guid, string, or long.
 */
namespace Obvilin.Service.Shared.BlipData
{
  public enum BlipDataPropKeyedCollectionKeyType
  {
    Guid,
    String,
    Long
  }
}
