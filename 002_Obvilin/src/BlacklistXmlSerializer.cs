/*
 * Replaces the local IP blacklist with entries read from an XML element, and writes the current
 * entries back out as XML. Each entry is an IPBlackListValue child with IPRange and Description
 * attributes. Both directions open a fresh LocalBlacklistRepository from the given factory, so the
 * repository is the only state they share.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using Obvilin.Client.Repository;
using Obvilin.ProviderInterface;

internal sealed class BlacklistXmlSerializer : IXmlRepositoryEntry
{
    public void LoadFromXml(XElement _element, RepositoryFactory _factory)
    {
        var r = new LocalBlacklistRepository(_factory);

        ListEntryInfo[] blacklistEntries = r.GetBlacklistRangesAndAddresses();

        // Every current entry is removed before anything is parsed, so an element whose children
        // are all invalid leaves the blacklist empty.
        Tuple<Guid, bool>[] removeThese = blacklistEntries.Select(e => Tuple.Create(e.ID, e.IPRange.CoversSingleAddress)).ToArray();
        r.RemoveManyBlacklistEntries(removeThese);


        System.Collections.Generic.IEnumerable<XElement> values = _element.Elements("IPBlackListValue");
        foreach (XElement item in values)
        {
            // Children with a missing or unparsable IPRange are skipped without error.
            XAttribute attr = item.Attribute("IPRange");
            if (attr == null)
                continue;

            IPRange range = IPRange.TryParse(attr.Value);
            if (range == null)
                continue;

            XAttribute attr2 = item.Attribute("Description");
            string desc2 = (attr2 == null) ? null : attr2.Value;

            r.AddBlacklistEntry(range, desc2);
        }
    }

    public XElement SaveToXml(RepositoryFactory _factory)
    {
        var r = new LocalBlacklistRepository(_factory);

        ListEntryInfo[] blacklistEntries = r.GetBlacklistRangesAndAddresses();

        // The IPRange object is written as its string form, which LoadFromXml reads back through
        // IPRange.TryParse. A null description is written as an empty string, so it loads back as
        // an empty string rather than null.
        System.Collections.Generic.IEnumerable<XElement> values = blacklistEntries.Select(c => new XElement("IPBlackListValue",
            new XAttribute("IPRange", c.IPRange),
            new XAttribute("Description", c.Description ?? String.Empty)));

        return new XElement(GetDescription(), values);
    }

    public String GetName()
    {
        return "ipblacklist.conf";
    }

    public String GetDescription()
    {
        return "IPblackList";
    }
}
