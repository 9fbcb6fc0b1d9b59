/*
 * Imports and exports the user's whitelist ranges as XML. LoadFromXml removes the stored ranges
 * that have an ID and are not network-interface entries, then adds one range for each element with
 * a parseable range attribute; the description is optional. SaveToXml writes every range that is
 * not a network-interface entry. Network-interface ranges are never exported and never removed.
 */
#region Using Directives

using System;
using System.Linq;
using System.Xml.Linq;

using Obvilin.Client.Repository;
using Obvilin.ClientCommon.WPF.RadarModels;
using Obvilin.ProviderInterface;

#endregion

#region WhitelistXmlSection
internal sealed class WhitelistXmlSection : IXmlRepositoryEntry
{
  public void LoadFromXml(XElement settingsElement, RepositoryFactory db)
  {
    var whitelistRepository = new WhitelistRepository(db);

    // Each removal passes the entry's ID together with whether its range covers a single address.
    var builtInWhitelistEntries = whitelistRepository.GetAllWhitelistRanges().Where(
      o => !o.IsNetworkInterface && o.ID.HasValue)
      .Select(q => Tuple.Create(q.ID.Value, q.IPRange.CoversSingleAddress))
      .ToArray();

    whitelistRepository.RemoveManyWhitelistEntries(builtInWhitelistEntries);

    // Elements are read with the same element and attribute names that SaveToXml writes.
    var whitelistEntries = settingsElement.Elements(
      StringResolver.GetString(2036255955));

    foreach (var entry in whitelistEntries)
    {
      var ipRangeString = entry.Attribute(StringResolver.GetString(2036255975));

      if (ipRangeString == null)
      {
        continue;
      }

      var ipRange = IPRange.TryParse(ipRangeString.Value);

      if (ipRange == null)
      {
        continue;
      }

      var descriptionAttribute = entry.Attribute(StringResolver.GetString(2036255989));
      var description = descriptionAttribute == null ? null : descriptionAttribute.Value;
      // Ranges are added without checking for duplicates, and an element without a description
      // stores null.
      whitelistRepository.AddIPRange(ipRange, description);
    }
  }

  public XElement SaveToXml(RepositoryFactory db)
  {
    var whitelistRepository = new WhitelistRepository(db);

    // Ranges without an ID are exported here but are left in place by the removal step in
    // LoadFromXml.
    var ranges = whitelistRepository.GetAllWhitelistRanges()
                                    .Where(o => !o.IsNetworkInterface)
                                    .Select(
                                      o =>
                                      new XElement(
                                        StringResolver.GetString(2036255955),
                                        new XAttribute(
                                          StringResolver.GetString(2036255975),
                                          o.IPRange),
                                        new XAttribute(
                                          StringResolver.GetString(2036255989),
                                          o.Description ?? string.Empty)));

    return new XElement(this.GetDescription(), ranges);
  }

  public string GetName()
  {
    return "WhitelistSettings";
  }

  public string GetDescription()
  {
    return "whitelist";
  }
}
#endregion
