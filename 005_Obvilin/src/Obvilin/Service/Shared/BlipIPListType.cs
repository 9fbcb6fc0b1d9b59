/*
 * Kinds of IP list: safelist, blocklist, or GeoIP override list.
 */
namespace Obvilin.Service.Shared
{
  public enum BlipIPListType
  {
    Safelist,
    Blocklist,
    GeoIPOverrideList
  }
}
