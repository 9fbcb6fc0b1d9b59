using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;
using System.Xml;
using System.IO;
using Obvilin.Client.Repository;
using Obvilin.ClientCommon;
using Obvilin.Client.Core.XMLModels;
using Obvilin.ClientCommon.Core;
using Obvilin.ClientCommon.WPF;
using Obvilin.ProviderInterface;

namespace Obvilin.Client.Core
{
	/// <summary>
	/// Handles sections for the settings file about GeoIP override entries.
	/// </summary>
	internal class GeoIPOverrideSectionHandler : ISettingsFileSectionHandler
	{
		/// <summary>
		/// Reads a special settings section for GeoIP Overrides from the DOM model and adds it to the repository.
		/// </summary>
		/// <param name="element">The element.</param>
		/// <param name="repositoryFactory">The repository factory to use for saving.</param>
		public void ReadAndApply(XElement element, RepositoryFactory repositoryFactory)
		{
			var repo = new GeoIPOverrideRepository(repositoryFactory);

			// Import replaces the section: all overrides are removed before any entry is read,
			// even if the element has no valid entries.
			repo.RemoveAllGeoIPOverrideEntries();

			var entries = element.Elements("entry");
			foreach (var e in entries)
			{
				var att = e.Attribute("ipRange");
				if (att == null)
					continue;

				// Entries whose range does not parse are skipped without error, so a bad entry is
				// lost on import.
				var ipRange = IPRange.TryParse(att.Value);
				if (ipRange == null)
					continue;

				var desc = e.Attribute("description");
				var descValue = (desc == null ? null : desc.Value);

				var countryCode = e.Attribute("countryCode");
				if (countryCode == null)
					continue;

				var cc = countryCode.Value;
				// Only two-character country codes are accepted. Length is the only check, so "ZZ"
				// passes and "USA" is skipped.
				if (cc == null || cc.Length != 2)
					continue;

				repo.AddGeoIPOverrideEntry(ipRange, cc, descValue);
			}
		}

		/// <summary>
		/// Gets the DOM model of the GeoIP override section for serializing in the settings file.
		/// </summary>
		/// <param name="repositoryFactory">The repository factory to use for accessing entries.</param>
		/// <returns>An XML element ready to be added to the settings file document in the client.</returns>
		public XElement SectionToSave(RepositoryFactory repositoryFactory)
		{
			var repo = new GeoIPOverrideRepository(repositoryFactory);

			var list = repo.GetGeoIPOverrideEntries().
				Select(e => new XElement("entry",
					new XAttribute("countryCode", e.CountryCode),
					new XAttribute("ipRange", e.IPRange),
					new XAttribute("description", e.Description ?? "")
				));
			
			return new XElement(StoreSectionName, list);
		}

		/// <summary>
		/// Gets a human-readable section name to display in progress report messages.
		/// </summary>
		public string ReadableSectionName { get { return ("GeoIP data override entries"); } }

		/// <summary>
		/// Gets the section name to store settings under in the XML document.
		/// </summary>
		public string StoreSectionName { get { return "geoIPOverride"; } }
	}

	/// <summary>
	/// Handles sections for the settings file about local blacklist entries.
	/// </summary>
	internal class LocalBlacklistSectionHandler : ISettingsFileSectionHandler
	{
		/// <summary>
		/// Reads a special settings section for local blacklist from the DOM model and adds it to the repository.
		/// </summary>
		/// <param name="element">The element.</param>
		/// <param name="repositoryFactory">The repository factory to use for saving.</param>
		public void ReadAndApply(XElement element, RepositoryFactory repositoryFactory)
		{
			var repo = new LocalBlacklistRepository(repositoryFactory);

			// remove all
			var toRemove = (
					from m in repo.GetBlacklistRangesAndAddresses()
					select Tuple.Create(m.ID, m.IPRange.CoversSingleAddress)
				).
				ToArray();

			repo.RemoveManyBlacklistEntries(toRemove);

			// add new
			var entries = element.Elements("entry");
			foreach (var e in entries)
			{
				var att = e.Attribute("ipRange");
				if (att == null)
					continue;

				var ipRange = IPRange.TryParse(att.Value);
				if (ipRange == null)
					continue;

				var desc = e.Attribute("description");
				var descValue = (desc == null ? null : desc.Value);

				// Entries are added one at a time, and duplicate ranges in the file are passed to
				// the repository as they are.
				repo.AddBlacklistEntry(ipRange, descValue);
			}
		}

		/// <summary>
		/// Gets the DOM model of the local blacklist section for serializing in the settings file.
		/// </summary>
		/// <param name="repositoryFactory">The repository factory to use for accessing entries.</param>
		/// <returns>An XML element ready to be added to the settings file document in the client.</returns>
		public XElement SectionToSave(RepositoryFactory repositoryFactory)
		{
			var repo = new LocalBlacklistRepository(repositoryFactory);

			var list = repo.GetBlacklistRangesAndAddresses().
				Select(m => new XElement("entry",
					new XAttribute("ipRange", m.IPRange),
					new XAttribute("description", m.Description ?? "")
				));

			return new XElement(StoreSectionName, list);
		}

		/// <summary>
		/// Gets a human-readable section name to display in progress report messages.
		/// </summary>
		public string ReadableSectionName { get { return ("Local blacklist entries"); } }

		/// <summary>
		/// Gets the section name to store settings under in the XML document.
		/// </summary>
		public string StoreSectionName { get { return "localBlacklist"; } }
	}

	/// <summary>
	/// Handles sections for the settings file about detector rules settings.
	/// </summary>
	internal class DetectorRulesSectionHandler : ISettingsFileSectionHandler
	{
		private readonly string[] _allowedDetectorTypes;

		/// <summary>
		/// Initializes a new instance of the <see cref="DetectorRulesSectionHandler"/> class.
		/// </summary>
		/// <param name="allowedDetectorTypes">Only rules of supported types are preserved, or null.</param>
		public DetectorRulesSectionHandler(string[] allowedDetectorTypes = null)
		{
			_allowedDetectorTypes = allowedDetectorTypes;
		}

		/// <summary>
		/// Reads the detector rules settings from an XML element and applies settings to the
		/// repository operating under the supplied data context.
		/// </summary>
		/// <param name="element">The element.</param>
		/// <param name="repositoryFactory">The repository factory to use for saving.</param>
		public void ReadAndApply(XElement element, RepositoryFactory repositoryFactory)
		{
			var detectorsMetadataByType = AllKnownDetectors.GetAllMetadataByDetectorName();
			var detectorXMLModelsXElements = element.Elements("detector");
			var drderepositoryFactory = new DetectorRuleRepositoryFactory(repositoryFactory);

			foreach(var detectorXMLModelXElement in detectorXMLModelsXElements){

				// The model can come back null if the element does not deserialize to a
				// DetectorXMLModel, and the next line reads its Type without a null check.
				var xmlModel = FromXElement<DetectorXMLModel>(detectorXMLModelXElement);

				var detectorMetadata = detectorsMetadataByType.GetOrDefault(xmlModel.Type);

				if (detectorMetadata == null)
					continue;

				// The allowed-types filter runs after the metadata lookup, so a type must be both
				// known to AllKnownDetectors and listed here to be imported. Unknown or filtered
				// detector types keep their existing rules, because the delete step below is
				// skipped for them.
				if (_allowedDetectorTypes != null && !_allowedDetectorTypes.Contains(xmlModel.Type))
					continue;


				var rulesrepo = drderepositoryFactory.GetNonSpecificRepository(detectorMetadata.DetectorName, detectorMetadata.ObservationTypeName, detectorMetadata.RuleCriteriaFields);

				//First delete all rules for this particular detector type. Normally, this shouldn't have any
				//but the sectionhandlers are written to be idempotent under multiple calls.
				//They are deleted only once every imported rule has been read, so a criteria parse failure keeps them.
				var toRemove = rulesrepo.GetAllRules().Select(x => x.Item1).ToArray();
				var toCreate = new List<DetectorRule>();

				//ADD processsing

				foreach (var rule in xmlModel.Rules ?? new RuleXMLModel[0])
				{
					// Rules with zero or negative occurrences, trigger window or lockout duration
					// are dropped silently, not rejected. A window of 0.5 s passes because
					// TotalSeconds is fractional.
					if (rule.Occurrences <= 0)
						continue;

					if (rule.TriggerWindow_TimeSpan.TotalSeconds<=0)
						continue;

					if (rule.LockoutDuration_TimeSpan.TotalSeconds <= 0)
						continue;


					var newRule= new DetectorRule(rule.Name, rule.Priority,
						rule.IsEnabled, rule.TriggerWindow_TimeSpan,
						rule.Occurrences, rule.LockoutDuration_TimeSpan,
						detectorMetadata.ObservationTypeName, detectorMetadata.RuleCriteriaFields);

					// The criteria are passed on as text with the wrapper name "criteria", the
					// same name SectionToSave uses when writing them.
					newRule.Criteria.PopulateFromXElement("criteria", rule.CriteriaWrapper.ToString());


					toCreate.Add(newRule);
					
				}

				foreach (var ruleid in toRemove)
					rulesrepo.RemoveRule(ruleid);
				foreach (var newRule in toCreate)
					rulesrepo.CreateRule(newRule);



			}


		}



		/// <summary>
		/// Gets the complete detector rules settings in an object that can be serialized to the settings file.
		/// </summary>
		/// <param name="repositoryFactory">The repository factory to use for accessing data.</param>
		/// <returns>An object ready to be added to the settings file document in the client.</returns>
		public XElement SectionToSave(RepositoryFactory repositoryFactory)
		{
			var knownDetectors = AllKnownDetectors.GetAllMetadataInDetectorOrder();
			var repositoryFactory_ = new DetectorRuleRepositoryFactory(repositoryFactory);


			XElement xelMainNode = new XElement(StoreSectionName);


			foreach (var detector in knownDetectors)
			{
				var rulesrepo = repositoryFactory_.GetNonSpecificRepository(detector.DetectorName, 
					detector.ObservationTypeName, detector.RuleCriteriaFields);
							
				// The repository is fetched before the filter check, so it is created even for
				// detector types that are skipped.
				if (_allowedDetectorTypes != null && !_allowedDetectorTypes.Contains(detector.DetectorName))
					continue;

				var rules = rulesrepo.GetAllRules();

				List<RuleXMLModel> ruleXmlModels = new List<RuleXMLModel>();

				foreach (var ruleInTuple  in rules)
				{
					IDetectorRule rule = ruleInTuple.Item2; 
					
					var ruleModel = new RuleXMLModel()
					{
						Name = rule.Name,
						IsEnabled = rule.IsEnabled,
						Occurrences = rule.OccurrencesCount,
						TriggerWindow_TimeSpan = rule.TriggerWindow,
						LockoutDuration_TimeSpan = rule.LockoutDuration,
						Priority = rule.Priority
					};
                    
					var criteriaWrapper=rule.Criteria.ToXElement("criteria");

					ruleModel.CriteriaWrapper = criteriaWrapper;

					ruleXmlModels.Add(ruleModel);

				}

				// A detector with no rules is still written with an empty Rules array. On import
				// that empty entry clears the detector's rules.
				DetectorXMLModel detectorXmlModel = new DetectorXMLModel() {
					Type=detector.DetectorName,
					Rules= ruleXmlModels.ToArray()
				};


				XElement detectorxmlmodelxelement = ToXElement<DetectorXMLModel>(detectorXmlModel);

				xelMainNode.Add(detectorxmlmodelxelement);

			}

			return xelMainNode;

		}


		private XElement ToXElement<T>(T item) where T : class
		
		{
			XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));

			using (var stream = new MemoryStream())
			{
				xmlSerializer.Serialize(stream, item);
				// The stream is rewound so XElement.Load reads the document just written instead
				// of starting at the end.
				stream.Position = 0;
				using (var xmlReader = XmlReader.Create(stream))
				{
					var xElement = XElement.Load(xmlReader);
					return xElement;
					
				}
					
			}
		}

		/// <summary>
		/// Deserializes by first writing the element to a stream with an XElement serializer, then
		/// reading that stream as T. Yields null when the result is not a T.
		/// </summary>
		private T FromXElement<T>(XElement xe) where T : class
		{
			//Dummy line to serialize/deserialize namespaces.
			XmlSerializer ser = new XmlSerializer(typeof(XElement));


			using (MemoryStream mem = new MemoryStream())
			{
				ser.Serialize(mem, xe);
				mem.Position = 0;
				ser = new XmlSerializer(typeof(T));
				var deseriliazedObj = ser.Deserialize(mem);


				return (deseriliazedObj as T);

			}
		}

		/// <summary>
		/// Gets a human-readable section name to display in progress report messages.
		/// </summary>
		public string ReadableSectionName { get { return ("Detector rules"); } }
	
		/// <summary>
		/// Gets the section name to store settings under in the XML document.
		/// </summary>
		public string StoreSectionName { get { return "detectorRules"; } }
	}
}
