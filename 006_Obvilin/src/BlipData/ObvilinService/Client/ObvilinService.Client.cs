/*
 * Exposes the properties of a settings root to a generic property visitor. A single shared
 * dispatcher reports that the root has no sub-groups. For each of sixteen named properties, it
 * builds a lens over the root's ValueHolder and passes that lens, with the caller's values object,
 * to the matching Visit method for the property's kind. VisitProperties visits every property in a
 * fixed order, and VisitSpecificProperty visits just the one whose name is given. Both methods do
 * nothing when the group is not a SettingsConfigurationRoot, and they must build identical lenses
 * for the same name.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel.Design;
using System.IO;
using System.Net.Http;
using System.Net.WebSockets;

using Obvilin.Shared;
using Obvilin.BlipData.AdminClient;
using Obvilin.BlipData.Extensions;
using Obvilin.BlipData.Services;
using Obvilin.Configuration;
using Obvilin.BlipData.Common;
using Obvilin.GeoIP;

using Obvilin.Service.Api.Client;

using Obvilin.Service.Shared;
using Obvilin.Service.Shared.BlipData;

namespace Obvilin.BlipData.ObvilinService.Client
{
	#pragma warning disable

	#region Blip-data Client for 'SettingsConfigurationRoot'

	/// <summary>
	/// Holds no fields, so one instance can serve every SettingsConfigurationRoot. All per-call
	/// state comes in through the method arguments.
	/// </summary>
	internal class SettingsConfigurationRootVisitorDispatcher : IBlipDataGroupVisitorDispatcher
	{
		/// <summary>
		/// Shared singleton handed out as the dispatcher for the root. This is possible because the
		/// class keeps no state between calls.
		/// </summary>
		public static SettingsConfigurationRootVisitorDispatcher VisitorDispatcher { get; } = new SettingsConfigurationRootVisitorDispatcher();

		/// <summary>
		/// Returns null for every input and every group name, so a lookup for a child group beneath
		/// this root never finds one.
		/// </summary>
		public (IHasGroupPath group, IBlipDataGroupVisitorDispatcher dispatcher)? FindSubGroup(IHasGroupPath currentGroup, string group)
		{
			var typedGroup = currentGroup as SettingsConfigurationRoot;
			return null;
		}
		/// <summary>
		/// Returns an empty array whatever the input, so a walk that enumerates sub-groups stops at
		/// this level and continues only through the properties.
		/// </summary>
		public IEnumerable<(IHasGroupPath group, IBlipDataGroupVisitorDispatcher dispatcher)> EnumerateSubGroups(IHasGroupPath currentGroup)
		{
			var typedGroup = currentGroup as SettingsConfigurationRoot;
			return new(IHasGroupPath target, IBlipDataGroupVisitorDispatcher dispatcher)[] {};
		}

		/// <summary>
		/// The order of the Visit calls below is the order in which the visitor receives the
		/// properties. If currentGroup is null or some other type, the 'as' cast yields null and
		/// the method returns without visiting anything or throwing.
		/// </summary>
		public void VisitProperties(IHasGroupPath currentGroup, IBlipDataGroupPropertyVisitorDispatcher propertyVisitor, IBlipDataGroupPropertyVisitorDispatcherModelValues values)
		{
			var typedGroup = currentGroup as SettingsConfigurationRoot;

			// The whole body depends on this check. Without it, each lambda and each ValueHolder
			// access would dereference null.
			if (typedGroup != null)
			{
				// Keyed-collection lenses wrap the collection object fetched from the ValueHolder,
				// not a getter/setter pair, so the visitor works on the collection's entries, here
				// keyed by Guid. The name passed to Create and the ValueHolder key are the same
				// literal. If one changes without the other, the lens would report one name while
				// reading another slot.
				propertyVisitor.VisitShapeKeyedCollectionProperty(
					currentGroup,
					typedGroup, 
					LensPropShapeKeyedCollectionIncrementalUpdates<SettingsConfigurationRoot, Safelist, Guid>.Create(
						typedGroup, 
						"Safelists",
						typedGroup.ValueHolder.GetKeyedCollection<Safelist, Guid>("Safelists")
					),
					values
				);
				propertyVisitor.VisitShapeKeyedCollectionProperty(
					currentGroup,
					typedGroup, 
					LensPropShapeKeyedCollectionIncrementalUpdates<SettingsConfigurationRoot, SafelistEntry, Guid>.Create(
						typedGroup, 
						"SafelistEntries",
						typedGroup.ValueHolder.GetKeyedCollection<SafelistEntry, Guid>("SafelistEntries")
					),
					values
				);
				propertyVisitor.VisitShapeKeyedCollectionProperty(
					currentGroup,
					typedGroup, 
					LensPropShapeKeyedCollectionIncrementalUpdates<SettingsConfigurationRoot, Blocklist, Guid>.Create(
						typedGroup, 
						"Blocklists",
						typedGroup.ValueHolder.GetKeyedCollection<Blocklist, Guid>("Blocklists")
					),
					values
				);
				propertyVisitor.VisitShapeKeyedCollectionProperty(
					currentGroup,
					typedGroup, 
					LensPropShapeKeyedCollectionIncrementalUpdates<SettingsConfigurationRoot, BlocklistEntry, Guid>.Create(
						typedGroup, 
						"BlocklistEntries",
						typedGroup.ValueHolder.GetKeyedCollection<BlocklistEntry, Guid>("BlocklistEntries")
					),
					values
				);
				propertyVisitor.VisitShapeKeyedCollectionProperty(
					currentGroup,
					typedGroup, 
					LensPropShapeKeyedCollectionIncrementalUpdates<SettingsConfigurationRoot, GeoIPOverrideList, Guid>.Create(
						typedGroup, 
						"GeoIPOverrideLists",
						typedGroup.ValueHolder.GetKeyedCollection<GeoIPOverrideList, Guid>("GeoIPOverrideLists")
					),
					values
				);
				propertyVisitor.VisitShapeKeyedCollectionProperty(
					currentGroup,
					typedGroup, 
					LensPropShapeKeyedCollectionIncrementalUpdates<SettingsConfigurationRoot, GeoIPOverrideListEntry, Guid>.Create(
						typedGroup, 
						"GeoIPOverrideListEntries",
						typedGroup.ValueHolder.GetKeyedCollection<GeoIPOverrideListEntry, Guid>("GeoIPOverrideListEntries")
					),
					values
				);
				// Scalar lenses take two delegates. The getter reads ResetOnSuccess.Value each
				// time it is invoked, so the visitor sees the value current at that moment, not at
				// lens creation. The setter writes through the bool? slot in the ValueHolder.
				propertyVisitor.VisitBoolProperty(
					currentGroup,
					typedGroup, 
					LensPropBool<SettingsConfigurationRoot>.Create(
						typedGroup, 
						"ResetOnSuccess",
						() => typedGroup.ResetOnSuccess.Value,
						v => typedGroup.ValueHolder.GetMutableValue<bool?>("ResetOnSuccess").Update(v)
					),
					values
				);
				// DetectorInfos is keyed by string, unlike the Guid-keyed collections around it,
				// so its entries are addressed by a text key.
				propertyVisitor.VisitShapeKeyedCollectionProperty(
					currentGroup,
					typedGroup, 
					LensPropShapeKeyedCollectionIncrementalUpdates<SettingsConfigurationRoot, DetectorInfo, string>.Create(
						typedGroup, 
						"DetectorInfos",
						typedGroup.ValueHolder.GetKeyedCollection<DetectorInfo, string>("DetectorInfos")
					),
					values
				);
				// Shape lenses take a third delegate, a factory that calls
				// MaxMindSettings.CreateBlankSlate. The lens receives it alongside the getter and
				// setter, so a fresh instance of the shape can be produced on request.
				propertyVisitor.VisitShapeProperty(
					currentGroup,
					typedGroup, 
					LensPropShape<SettingsConfigurationRoot, MaxMindSettings>.Create(
						typedGroup, 
						"MaxMindSettings",
						() => typedGroup.MaxMindSettings.Value,
						v => typedGroup.ValueHolder.GetMutableValue<MaxMindSettings>("MaxMindSettings").Update(v),
						() => MaxMindSettings.CreateBlankSlate()
					),
					values
				);
				// Same pattern as MaxMindSettings. The getter reads DetectorSettings.Value, the
				// setter replaces the DetectorSettings slot, and the factory supplies a
				// blank-slate DetectorSettings.
				propertyVisitor.VisitShapeProperty(
					currentGroup,
					typedGroup, 
					LensPropShape<SettingsConfigurationRoot, DetectorSettings>.Create(
						typedGroup, 
						"DetectorSettings",
						() => typedGroup.DetectorSettings.Value,
						v => typedGroup.ValueHolder.GetMutableValue<DetectorSettings>("DetectorSettings").Update(v),
						() => DetectorSettings.CreateBlankSlate()
					),
					values
				);
				// Rules and RuleGroups are separate Guid-keyed collections, each with its own
				// ValueHolder key.
				propertyVisitor.VisitShapeKeyedCollectionProperty(
					currentGroup,
					typedGroup, 
					LensPropShapeKeyedCollectionIncrementalUpdates<SettingsConfigurationRoot, RuleInfo, Guid>.Create(
						typedGroup, 
						"Rules",
						typedGroup.ValueHolder.GetKeyedCollection<RuleInfo, Guid>("Rules")
					),
					values
				);
				propertyVisitor.VisitShapeKeyedCollectionProperty(
					currentGroup,
					typedGroup, 
					LensPropShapeKeyedCollectionIncrementalUpdates<SettingsConfigurationRoot, RuleGroupInfo, Guid>.Create(
						typedGroup, 
						"RuleGroups",
						typedGroup.ValueHolder.GetKeyedCollection<RuleGroupInfo, Guid>("RuleGroups")
					),
					values
				);
				// The setter's slot type is plain string, not a nullable wrapper, because string
				// is already a reference type.
				propertyVisitor.VisitStringProperty(
					currentGroup,
					typedGroup, 
					LensPropString<SettingsConfigurationRoot>.Create(
						typedGroup, 
						"BlockingProvider",
						() => typedGroup.BlockingProvider.Value,
						v => typedGroup.ValueHolder.GetMutableValue<string>("BlockingProvider").Update(v)
					),
					values
				);
				// The getter reads through GlobalBlockListDays.Value, while the setter writes a
				// long? into the ValueHolder slot.
				propertyVisitor.VisitLongProperty(
					currentGroup,
					typedGroup, 
					LensPropLong<SettingsConfigurationRoot>.Create(
						typedGroup, 
						"GlobalBlockListDays",
						() => typedGroup.GlobalBlockListDays.Value,
						v => typedGroup.ValueHolder.GetMutableValue<long?>("GlobalBlockListDays").Update(v)
					),
					values
				);
				// Shape lens for SMTPSettings with its own blank-slate factory, built the same way
				// as the other shape properties.
				propertyVisitor.VisitShapeProperty(
					currentGroup,
					typedGroup, 
					LensPropShape<SettingsConfigurationRoot, SMTPSettings>.Create(
						typedGroup, 
						"SMTPSettings",
						() => typedGroup.SMTPSettings.Value,
						v => typedGroup.ValueHolder.GetMutableValue<SMTPSettings>("SMTPSettings").Update(v),
						() => SMTPSettings.CreateBlankSlate()
					),
					values
				);
				// The property and ValueHolder key are "ReportRecipient" (singular), but the shape
				// type is ReportRecipients. The key strings must stay exactly as written for the
				// lookup to hit the same slot.
				propertyVisitor.VisitShapeProperty(
					currentGroup,
					typedGroup, 
					LensPropShape<SettingsConfigurationRoot, ReportRecipients>.Create(
						typedGroup, 
						"ReportRecipient",
						() => typedGroup.ReportRecipient.Value,
						v => typedGroup.ValueHolder.GetMutableValue<ReportRecipients>("ReportRecipient").Update(v),
						() => ReportRecipients.CreateBlankSlate()
					),
					values
				);
			}
		}
		/// <summary>
		/// Handles a single property by name. Each branch builds the same lens as the matching call
		/// in VisitProperties, so any change to one method has to be mirrored in the other. String
		/// == compares ordinally and is case-sensitive. For example, "Rules" reaches the RuleInfo
		/// branch, but "rules", an unknown name or null matches no branch and nothing is visited.
		/// </summary>
		public void VisitSpecificProperty(IHasGroupPath currentGroup, string propertyName, IBlipDataGroupPropertyVisitorDispatcher propertyVisitor, IBlipDataGroupPropertyVisitorDispatcherModelValues values)
		{
			var typedGroup = currentGroup as SettingsConfigurationRoot;

			// As in VisitProperties, a group of another type or a null group makes the method a
			// silent no-op.
			if (typedGroup != null)
			{
				// The names tested below are all distinct, so at most one branch runs for a given
				// propertyName.
				if (propertyName == "Safelists")
				{
					propertyVisitor.VisitShapeKeyedCollectionProperty(
						currentGroup,
						typedGroup, 
						LensPropShapeKeyedCollectionIncrementalUpdates<SettingsConfigurationRoot, Safelist, Guid>.Create(
							typedGroup, 
							"Safelists",
							typedGroup.ValueHolder.GetKeyedCollection<Safelist, Guid>("Safelists")
						),
						values
					);
				}
				else if (propertyName == "SafelistEntries")
				{
					// Same Guid-keyed lens as the SafelistEntries visit in VisitProperties.
					propertyVisitor.VisitShapeKeyedCollectionProperty(
						currentGroup,
						typedGroup, 
						LensPropShapeKeyedCollectionIncrementalUpdates<SettingsConfigurationRoot, SafelistEntry, Guid>.Create(
							typedGroup, 
							"SafelistEntries",
							typedGroup.ValueHolder.GetKeyedCollection<SafelistEntry, Guid>("SafelistEntries")
						),
						values
					);
				}
				else if (propertyName == "Blocklists")
				{
					// Same Guid-keyed lens as the Blocklists visit in VisitProperties.
					propertyVisitor.VisitShapeKeyedCollectionProperty(
						currentGroup,
						typedGroup, 
						LensPropShapeKeyedCollectionIncrementalUpdates<SettingsConfigurationRoot, Blocklist, Guid>.Create(
							typedGroup, 
							"Blocklists",
							typedGroup.ValueHolder.GetKeyedCollection<Blocklist, Guid>("Blocklists")
						),
						values
					);
				}
				else if (propertyName == "BlocklistEntries")
				{
					// Same Guid-keyed lens as the BlocklistEntries visit in VisitProperties.
					propertyVisitor.VisitShapeKeyedCollectionProperty(
						currentGroup,
						typedGroup, 
						LensPropShapeKeyedCollectionIncrementalUpdates<SettingsConfigurationRoot, BlocklistEntry, Guid>.Create(
							typedGroup, 
							"BlocklistEntries",
							typedGroup.ValueHolder.GetKeyedCollection<BlocklistEntry, Guid>("BlocklistEntries")
						),
						values
					);
				}
				else if (propertyName == "GeoIPOverrideLists")
				{
					// Same Guid-keyed lens as the GeoIPOverrideLists visit in VisitProperties.
					propertyVisitor.VisitShapeKeyedCollectionProperty(
						currentGroup,
						typedGroup, 
						LensPropShapeKeyedCollectionIncrementalUpdates<SettingsConfigurationRoot, GeoIPOverrideList, Guid>.Create(
							typedGroup, 
							"GeoIPOverrideLists",
							typedGroup.ValueHolder.GetKeyedCollection<GeoIPOverrideList, Guid>("GeoIPOverrideLists")
						),
						values
					);
				}
				else if (propertyName == "GeoIPOverrideListEntries")
				{
					// Same Guid-keyed lens as the GeoIPOverrideListEntries visit in
					// VisitProperties.
					propertyVisitor.VisitShapeKeyedCollectionProperty(
						currentGroup,
						typedGroup, 
						LensPropShapeKeyedCollectionIncrementalUpdates<SettingsConfigurationRoot, GeoIPOverrideListEntry, Guid>.Create(
							typedGroup, 
							"GeoIPOverrideListEntries",
							typedGroup.ValueHolder.GetKeyedCollection<GeoIPOverrideListEntry, Guid>("GeoIPOverrideListEntries")
						),
						values
					);
				}
				else if (propertyName == "ResetOnSuccess")
				{
					// Bool lens whose setter writes into the nullable bool? slot, as in
					// VisitProperties.
					propertyVisitor.VisitBoolProperty(
						currentGroup,
						typedGroup, 
						LensPropBool<SettingsConfigurationRoot>.Create(
							typedGroup, 
							"ResetOnSuccess",
							() => typedGroup.ResetOnSuccess.Value,
							v => typedGroup.ValueHolder.GetMutableValue<bool?>("ResetOnSuccess").Update(v)
						),
						values
					);
				}
				else if (propertyName == "DetectorInfos")
				{
					// String-keyed collection, matching the DetectorInfos lens in VisitProperties.
					propertyVisitor.VisitShapeKeyedCollectionProperty(
						currentGroup,
						typedGroup, 
						LensPropShapeKeyedCollectionIncrementalUpdates<SettingsConfigurationRoot, DetectorInfo, string>.Create(
							typedGroup, 
							"DetectorInfos",
							typedGroup.ValueHolder.GetKeyedCollection<DetectorInfo, string>("DetectorInfos")
						),
						values
					);
				}
				else if (propertyName == "MaxMindSettings")
				{
					// Shape lens with a blank-slate factory, matching VisitProperties.
					propertyVisitor.VisitShapeProperty(
						currentGroup,
						typedGroup, 
						LensPropShape<SettingsConfigurationRoot, MaxMindSettings>.Create(
							typedGroup, 
							"MaxMindSettings",
							() => typedGroup.MaxMindSettings.Value,
							v => typedGroup.ValueHolder.GetMutableValue<MaxMindSettings>("MaxMindSettings").Update(v),
							() => MaxMindSettings.CreateBlankSlate()
						),
						values
					);
				}
				else if (propertyName == "DetectorSettings")
				{
					// Shape lens for DetectorSettings with its blank-slate factory.
					propertyVisitor.VisitShapeProperty(
						currentGroup,
						typedGroup, 
						LensPropShape<SettingsConfigurationRoot, DetectorSettings>.Create(
							typedGroup, 
							"DetectorSettings",
							() => typedGroup.DetectorSettings.Value,
							v => typedGroup.ValueHolder.GetMutableValue<DetectorSettings>("DetectorSettings").Update(v),
							() => DetectorSettings.CreateBlankSlate()
						),
						values
					);
				}
				else if (propertyName == "Rules")
				{
					// Guid-keyed RuleInfo collection under the "Rules" key.
					propertyVisitor.VisitShapeKeyedCollectionProperty(
						currentGroup,
						typedGroup, 
						LensPropShapeKeyedCollectionIncrementalUpdates<SettingsConfigurationRoot, RuleInfo, Guid>.Create(
							typedGroup, 
							"Rules",
							typedGroup.ValueHolder.GetKeyedCollection<RuleInfo, Guid>("Rules")
						),
						values
					);
				}
				else if (propertyName == "RuleGroups")
				{
					// Guid-keyed RuleGroupInfo collection under the "RuleGroups" key.
					propertyVisitor.VisitShapeKeyedCollectionProperty(
						currentGroup,
						typedGroup, 
						LensPropShapeKeyedCollectionIncrementalUpdates<SettingsConfigurationRoot, RuleGroupInfo, Guid>.Create(
							typedGroup, 
							"RuleGroups",
							typedGroup.ValueHolder.GetKeyedCollection<RuleGroupInfo, Guid>("RuleGroups")
						),
						values
					);
				}
				else if (propertyName == "BlockingProvider")
				{
					// String lens. The getter and setter read and write the same
					// "BlockingProvider" slot.
					propertyVisitor.VisitStringProperty(
						currentGroup,
						typedGroup, 
						LensPropString<SettingsConfigurationRoot>.Create(
							typedGroup, 
							"BlockingProvider",
							() => typedGroup.BlockingProvider.Value,
							v => typedGroup.ValueHolder.GetMutableValue<string>("BlockingProvider").Update(v)
						),
						values
					);
				}
				else if (propertyName == "GlobalBlockListDays")
				{
					// Long lens whose setter writes a long? into the ValueHolder.
					propertyVisitor.VisitLongProperty(
						currentGroup,
						typedGroup, 
						LensPropLong<SettingsConfigurationRoot>.Create(
							typedGroup, 
							"GlobalBlockListDays",
							() => typedGroup.GlobalBlockListDays.Value,
							v => typedGroup.ValueHolder.GetMutableValue<long?>("GlobalBlockListDays").Update(v)
						),
						values
					);
				}
				else if (propertyName == "SMTPSettings")
				{
					// Shape lens for SMTPSettings with its blank-slate factory.
					propertyVisitor.VisitShapeProperty(
						currentGroup,
						typedGroup, 
						LensPropShape<SettingsConfigurationRoot, SMTPSettings>.Create(
							typedGroup, 
							"SMTPSettings",
							() => typedGroup.SMTPSettings.Value,
							v => typedGroup.ValueHolder.GetMutableValue<SMTPSettings>("SMTPSettings").Update(v),
							() => SMTPSettings.CreateBlankSlate()
						),
						values
					);
				}
				else if (propertyName == "ReportRecipient")
				{
					// Last branch. Its name is the singular "ReportRecipient" while its shape type
					// is ReportRecipients, and any other name falls through with no visit.
					propertyVisitor.VisitShapeProperty(
						currentGroup,
						typedGroup, 
						LensPropShape<SettingsConfigurationRoot, ReportRecipients>.Create(
							typedGroup, 
							"ReportRecipient",
							() => typedGroup.ReportRecipient.Value,
							v => typedGroup.ValueHolder.GetMutableValue<ReportRecipients>("ReportRecipient").Update(v),
							() => ReportRecipients.CreateBlankSlate()
						),
						values
					);
				}
			}
		}
	}

	#endregion

}
