/*
 * Imports and exports the GeoIP override table as XML. LoadFromXml clears every stored override,
 * then adds one for each child element that has a parseable range and a two-character country
 * code. SaveToXml writes each stored override back as an element with the same element and
 * attribute names, under a root named by GetDescription. Loading therefore replaces the table
 * rather than merging with it.
 */
#region Using Directives

using System;
using System.Linq;
using System.Xml.Linq;

using Obvilin.Client.Repository;
using Obvilin.ProviderInterface;

#endregion

#region GeoOverrideXmlSection
internal sealed class GeoOverrideXmlSection : IXmlRepositoryEntry
{
  public void LoadFromXml(XElement settingsElement, RepositoryFactory db)
  {
    var geoIPOverrideRepository = new GeoIPOverrideRepository(db);

    // Because the table is cleared first, input with no valid elements leaves it empty.
    geoIPOverrideRepository.RemoveAllGeoIPOverrideEntries();

    var geoIPOverrideEntries = settingsElement.Elements(
      StringResolver.GetString(2036255955));

    foreach (var entry in geoIPOverrideEntries)
    {
      var ipRangeAttr = entry.Attribute(StringResolver.GetString(2036255975));
      
      if (ipRangeAttr == null)
      {
        continue;
      }

      var ip = IPRange.TryParse(ipRangeAttr.Value);

      if (ip == null)
      {
        continue;
      }

      var descriptionAttr = entry.Attribute(StringResolver.GetString(2036255989));
      // The description is optional; a missing attribute gives null.
      var description = descriptionAttr == null ? null : descriptionAttr.Value;

      var countryCodeAttr = entry.Attribute(StringResolver.GetString(2036256007));

      if (countryCodeAttr == null)
      {
        continue;
      }

      var countryCode = countryCodeAttr.Value;

      // A country code must be exactly two characters, and its case is not checked; an element
      // that fails this is skipped without any log.
      if (countryCode == null || countryCode.Length != 2)
      {
        continue;
      }

      geoIPOverrideRepository.AddGeoIPOverrideEntry(ip, countryCode, description);
    }
  }

  public XElement SaveToXml(RepositoryFactory db)
  {
    var geoIPOverrideRepository = new GeoIPOverrideRepository(db);

    var geoip = geoIPOverrideRepository.GetGeoIPOverrideEntries();

    var geoipElements = geoip.Select(
      o => new XElement(
        StringResolver.GetString(2036255955),
        new XAttribute(StringResolver.GetString(2036256007), o.CountryCode),
        new XAttribute(StringResolver.GetString(2036255975), o.IPRange),
        new XAttribute(StringResolver.GetString(2036255989), o.Description ?? string.Empty)));

    return new XElement(this.GetDescription(), geoipElements);
  }

  public string GetName()
  {
    return "GeoIPOverride";
  }

  public string GetDescription()
  {
    return "geoip";
  }
}
#endregion
