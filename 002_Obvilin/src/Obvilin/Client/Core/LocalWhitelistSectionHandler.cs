/*
 * Exports the locally entered whitelist ranges to a settings XML section and imports them back,
 * replacing what was stored. Both directions leave ranges flagged as network interfaces alone.
 * Export filters them out, and import deletes only non-interface ranges that have an ID before
 * adding the ranges read from the file.
 */
using Obvilin.Client.Repository;
using Obvilin.ClientCommon.WPF.RadarModels;
using Obvilin.ProviderInterface;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Obvilin.Client.Core
{
    internal class LocalWhitelistSectionHandler : ISettingsFileSectionHandler
    {
        public void ReadAndApply(XElement element, RepositoryFactory repositoryFactory)
        {
            var rep = new WhitelistRepository(repositoryFactory);
            // Only stored ranges with an ID can be removed. Each one is identified by its ID plus
            // whether its range covers a single address, which is the pair
            // RemoveManyWhitelistEntries takes.
            var ranges = rep.GetAllWhitelistRanges()
                .Where(m => !m.IsNetworkInterface && m.ID.HasValue)
                .Select(m => Tuple.Create(m.ID.Value, m.IPRange.CoversSingleAddress))
                .ToArray();
            rep.RemoveManyWhitelistEntries(ranges);

            IEnumerable<XElement> entries = element.Elements("entry");
            foreach (XElement elEntry in entries)
            {
                var xeIPRange = elEntry.Attribute("ipRange");
                // An entry with a missing or unparseable ipRange is skipped without error, so a
                // bad entry drops that one range instead of stopping the import.
                if (xeIPRange == null)
                    continue;

                IPRange ipRange = IPRange.TryParse(xeIPRange.Value);
                if (ipRange == null)
                    continue;

                var xeDescription = elEntry.Attribute("description");
                // A missing description becomes null. Export writes a null description as an empty
                // string, so a round trip turns null into empty.
                string description = xeDescription == null ? null : xeDescription.Value;

                rep.AddIPRange(ipRange, description);
            }
        }

        public XElement SectionToSave(RepositoryFactory repositoryFactory)
        {
            var rep = new WhitelistRepository(repositoryFactory);

            IEnumerable<XElement> entries = rep.GetAllWhitelistRanges()
                .Where(m => !m.IsNetworkInterface)
                .Select(m => new XElement("entry"
                    , new XAttribute("ipRange", m.IPRange)
                    , new XAttribute("description", m.Description ?? "")));

            var element = new XElement(StoreSectionName, entries);
            return element;
        }

        public string ReadableSectionName
        {
            get { return "Whitelist entries"; }
        }

        public string StoreSectionName
        {
            get { return "localWhitelist"; }
        }
    }
}
