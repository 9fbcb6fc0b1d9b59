using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using Obvilin.Client;
using Obvilin.Client.Core.XMLModels;
using Obvilin.Client.Repository;
using Obvilin.ClientCommon;
using Obvilin.ClientCommon.Core;

/// <summary>
/// Reads and writes detector lockout rules as one XML element per detector, under a root named by
/// GetDescription.
/// </summary>
internal sealed class RuleSyncService : IXmlRepositoryEntry
{
    /// <summary>
    /// Detector names to limit import and export to; null means every known detector.
    /// </summary>
    private readonly string[] Nodes;

    public RuleSyncService(string[] nodes = null)
    {
        this.Nodes = nodes;
    }

    /// <summary>
    /// Transforms the elements into DetectorRules.
    /// </summary>
    public void LoadFromXml(XElement element, RepositoryFactory sqlRepositoryFactory) 
    {
        // Metadata keyed by detector name, so XML entries naming an unknown detector find nothing
        // and are skipped.
        var allMetadata = AllKnownDetectors.GetAllMetadataByDetectorName();
        var xmlDetectors = element.Elements(Definitions.detectorItemsElementKey);
        var repoFactory = new DetectorRuleRepositoryFactory(sqlRepositoryFactory);

        foreach (var e in xmlDetectors)
        {
            // Each detector element is turned back into its XML model through XmlSerializer, so it
            // must match the element shape that ConvertToElement writes.
            var d = this.ConvertToObject<DetectorXMLModel>(e);

            // Get detector metadata by its name
            var metadata = allMetadata.GetOrDefault(d.Type);

            // Skipping here leaves that detector's existing rules untouched, as does skipping for
            // a name outside Nodes.
            if (metadata == null)
            {
                // Detector name currently isn't recognized.
                continue;
            }
            else if (Nodes != null && !Nodes.Contains(d.Type))
            {
                continue;
            }

            // Get the rule repository for the given detector
            var ruleRepo = repoFactory.GetNonSpecificRepository(
                metadata.DetectorName, metadata.ObservationTypeName, metadata.RuleCriteriaFields);

            var existingRules = ruleRepo.GetAllRules().Select(x => x.Item1).ToArray();
            var importedRules = new List<DetectorRule>();

            // An entry with no rules still clears the detector, leaving it with no rules at all.
            if (d.Rules != null)
            {
                // Add all the imported ones
                foreach (var r in d.Rules)
                {
                    // A rule needs at least one occurrence and positive trigger window and lockout
                    // durations; any other rule is dropped without notice.
                    if (r.Occurrences <= 0 || r.TriggerWindow_TimeSpan.TotalSeconds <= 0 || r.LockoutDuration_TimeSpan.TotalSeconds <= 0)
                    {
                        // We don't want rules like these.
                        continue;
                    }

                    // Create the actual detector rule
                    var rule = new DetectorRule(r.Name, r.Priority, r.IsEnabled,
                        r.TriggerWindow_TimeSpan, r.Occurrences, r.LockoutDuration_TimeSpan,
                        metadata.ObservationTypeName, metadata.RuleCriteriaFields);

                    // Deserialize criteria fields from the saved XML. Throws exceptions if it goes wrong
                    rule.Criteria.PopulateFromXElement(DetectorExtraData.RuleCriteriaFieldsExtraDataBagName, r.CriteriaWrapper.ToString());

                    // A criteria parse failure throws above this, before any stored rule is
                    // deleted, so the detector keeps its existing rules.
                    importedRules.Add(rule);
                }
            }

            // Delete all existing
            // Import replaces rather than merges: every stored rule of the detector is removed
            // before the backup's rules are added, even when the backup holds none.
            foreach (var id in existingRules)
            {
                ruleRepo.RemoveRule(id);
            }

            foreach (var importedRule in importedRules)
            {
                ruleRepo.CreateRule(importedRule);
            }
        }
    }

    /// <summary>
    /// Transforms the DetectorRules into XML elements.
    /// </summary>
    public XElement SaveToXml(RepositoryFactory sqlRepositoryFactory)
    {
        // Exporting in detector order keeps the backup file in a stable order.
        var allMetadata = AllKnownDetectors.GetAllMetadataInDetectorOrder();
        var repoFactory = new DetectorRuleRepositoryFactory(sqlRepositoryFactory);

        // The root takes the description, not GetName.
        XElement detectors = new XElement(this.GetDescription());

        foreach (var detectorMetadata in allMetadata)
        {
            // Get the rule repository for the given detector
            var ruleRepo = repoFactory.GetNonSpecificRepository(
                detectorMetadata.DetectorName, detectorMetadata.ObservationTypeName, detectorMetadata.RuleCriteriaFields);

            // Only backup detectors that were choosen to be backed up.
            if (Nodes != null && !Nodes.Contains(detectorMetadata.DetectorName))
            {
                continue;
            }

            // Get and save all the rules for the detector
            var existingRules = ruleRepo.GetAllRules();
            // A detector with no rules is still written, as an empty entry, so importing it later
            // clears that detector.
            var ruleXmlModels = new List<RuleXMLModel>();

            foreach (var tuple in existingRules)
            {
                var rule = tuple.Item2;

                RuleXMLModel r = new RuleXMLModel();
                r.Name = rule.Name;
                r.IsEnabled = rule.IsEnabled;
                r.Occurrences = rule.OccurrencesCount;
                r.TriggerWindow_TimeSpan = rule.TriggerWindow;
                r.LockoutDuration_TimeSpan = rule.LockoutDuration;
                r.Priority = rule.Priority;
                var list = rule.Criteria.ToXElement(DetectorExtraData.RuleCriteriaFieldsExtraDataBagName);
                r.CriteriaWrapper = list;

                ruleXmlModels.Add(r);
            }

            var d = new DetectorXMLModel();
            d.Type = detectorMetadata.DetectorName;
            d.Rules = ruleXmlModels.ToArray();

            var element = this.ConvertToElement(d);
            detectors.Add(element);
        }

        return detectors;
    }

    /// <summary>
    /// Transforms a class into an XElement
    /// </summary>
    private XElement ConvertToElement<T>(T deserialized) where T : class
    {
        // Serializes to bytes and parses them back so the result is a detached XElement with the
        // serializer's element name.
        XmlSerializer xs = new XmlSerializer(typeof(T));
        using (MemoryStream ms = new MemoryStream())
        {
            xs.Serialize(ms, deserialized);
            ms.Position = 0;
            using (XmlReader xr = XmlReader.Create(ms))
            {
                return XElement.Load(xr);
            }
        }
    }

    /// <summary>
    /// Transforms an XElement into the given class
    /// </summary>
    private T ConvertToObject<T>(XElement element) where T : class
    {
        // Serializes the XElement itself, which writes the element's XML unchanged, then reads
        // those bytes as T.
        XmlSerializer xs = new XmlSerializer(typeof(XElement));

        using (MemoryStream ms = new MemoryStream())
        {
            xs.Serialize(ms, element);
            ms.Position = 0;
            xs = new XmlSerializer(typeof(T));

            var deserialized = xs.Deserialize(ms);

            // Null when the content deserializes to something other than T.
            return deserialized as T;
        }
    }

    public string GetName()
    {
        return "Detectors";
    }

    public string GetDescription()
    {
        return "Obvilin_Backup";
    }
}
