/*
 * Connects the SettingsConfigurationRoot settings object to the generic group-visitor machinery:
 * it reports that the root has no child groups, and it hands each top-level setting to a property
 * visitor wrapped in a typed lens. VisitProperties walks all twenty settings in a fixed order,
 * while VisitSpecificProperty picks a single setting by name. Both methods build identical lenses,
 * so the two lists have to be changed together. Each lens pairs the property name with a getter
 * that reads the setting's Value and a setter that calls its Update, so the visitor can read or
 * write the live root. The dispatcher keeps no state of its own, and a group of any other type
 * produces no visitor calls.
 */
using System;
using System.Collections.Generic;
using Obvilin.Service.Shared.BlipData;

#nullable enable

namespace Obvilin.BlipData.ObvilinService.Hoster
{
	/// <summary>
	/// Has no fields, so one shared instance can serve every call: all inputs arrive as parameters,
	/// and all results go to the visitor that is passed in.
	/// </summary>
	internal class SettingsConfigurationRootVisitorDispatcher : IBlipDataGroupVisitorDispatcher
	{
		/// <summary>
		/// Created once when the type is first used and exposed read-only. Because the class is
		/// stateless, any extra instance made with the implicit constructor would behave exactly
		/// the same.
		/// </summary>
		public static SettingsConfigurationRootVisitorDispatcher VisitorDispatcher { get; } = new SettingsConfigurationRootVisitorDispatcher();

		/// <summary>
		/// Looks up a named child group. It ignores both arguments and returns null for every name,
		/// including null or empty ones, so any requested subgroup of the root is reported as
		/// absent.
		/// </summary>
		public (IBlipDataGroup Group, IBlipDataGroupVisitorDispatcher VisitorDispatcher)? FindSubGroup(IBlipDataGroup currentGroup, string group)
		{
			// A null nullable tuple means "not found", which is distinct from a tuple that holds a
			// null group.
			return null;
		}

		/// <summary>
		/// Because this is an iterator, the body runs only when the result is enumerated, and the
		/// sequence it yields is always empty, whatever group is passed.
		/// </summary>
		public IEnumerable<(IBlipDataGroup Group, IBlipDataGroupVisitorDispatcher VisitorDispatcher)> EnumerateSubGroups(IBlipDataGroup currentGroup)
		{
			// no subgroups of SettingsConfigurationRoot
			var currentGroupRoot = currentGroup as SettingsConfigurationRoot;

			// Ends the iteration without producing an item, so a walk driven by this enumeration
			// finds nothing below the root.
			yield break;
		}

		/// <summary>
		/// Visits every top-level setting of the root in one pass. Each setting goes to the visitor
		/// method that matches its kind: keyed collection, single shape object, bool, string or
		/// long. The values argument is passed through untouched to every call and may be null.
		/// </summary>
		public void VisitProperties(IBlipDataGroup currentGroup, IBlipDataGroupPropertyVisitorDispatcher propertyVisitor, IBlipDataGroupPropertyVisitorDispatcherModelValues? values)
		{
			// The "as" cast yields null instead of throwing when the group is some other type or
			// is null, and the following check relies on that.
			var currentGroupRoot = currentGroup as SettingsConfigurationRoot;

			// For a non-root group the whole method is a no-op: no visitor call is made and no
			// error is raised.
			if (currentGroupRoot != null)
			{
				// The visitor sees the settings in the order of these twenty calls. Each lens is
				// created with the root and a property name taken from nameof, so renaming a
				// property changes the name the visitor receives. The getter and setter lambdas
				// capture the root variable, so they read the current Value and apply Update on
				// that same object whenever the visitor invokes them, not when the lens is built.
				propertyVisitor.VisitShapeKeyedCollectionProperty<SettingsConfigurationRoot, Common.Safelist, Guid>(currentGroup, currentGroupRoot, LensPropShapeKeyedCollection<SettingsConfigurationRoot, Common.Safelist, Guid>.Create(currentGroupRoot, nameof(currentGroupRoot.Safelists), getter: () => currentGroupRoot.Safelists.Value, setter: v => currentGroupRoot.Safelists.Update(v)), values);
				propertyVisitor.VisitShapeKeyedCollectionProperty<SettingsConfigurationRoot, Common.SafelistEntry, Guid>(currentGroup, currentGroupRoot, LensPropShapeKeyedCollection<SettingsConfigurationRoot, Common.SafelistEntry, Guid>.Create(currentGroupRoot, nameof(currentGroupRoot.SafelistEntries), getter: () => currentGroupRoot.SafelistEntries.Value, setter: v => currentGroupRoot.SafelistEntries.Update(v)), values);
				propertyVisitor.VisitShapeKeyedCollectionProperty<SettingsConfigurationRoot, Common.Blocklist, Guid>(currentGroup, currentGroupRoot, LensPropShapeKeyedCollection<SettingsConfigurationRoot, Common.Blocklist, Guid>.Create(currentGroupRoot, nameof(currentGroupRoot.Blocklists), getter: () => currentGroupRoot.Blocklists.Value, setter: v => currentGroupRoot.Blocklists.Update(v)), values);
				propertyVisitor.VisitShapeKeyedCollectionProperty<SettingsConfigurationRoot, Common.BlocklistEntry, Guid>(currentGroup, currentGroupRoot, LensPropShapeKeyedCollection<SettingsConfigurationRoot, Common.BlocklistEntry, Guid>.Create(currentGroupRoot, nameof(currentGroupRoot.BlocklistEntries), getter: () => currentGroupRoot.BlocklistEntries.Value, setter: v => currentGroupRoot.BlocklistEntries.Update(v)), values);
				propertyVisitor.VisitShapeKeyedCollectionProperty<SettingsConfigurationRoot, Common.GeoIPOverrideList, Guid>(currentGroup, currentGroupRoot, LensPropShapeKeyedCollection<SettingsConfigurationRoot, Common.GeoIPOverrideList, Guid>.Create(currentGroupRoot, nameof(currentGroupRoot.GeoIPOverrideLists), getter: () => currentGroupRoot.GeoIPOverrideLists.Value, setter: v => currentGroupRoot.GeoIPOverrideLists.Update(v)), values);
				propertyVisitor.VisitShapeKeyedCollectionProperty<SettingsConfigurationRoot, Common.GeoIPOverrideListEntry, Guid>(currentGroup, currentGroupRoot, LensPropShapeKeyedCollection<SettingsConfigurationRoot, Common.GeoIPOverrideListEntry, Guid>.Create(currentGroupRoot, nameof(currentGroupRoot.GeoIPOverrideListEntries), getter: () => currentGroupRoot.GeoIPOverrideListEntries.Value, setter: v => currentGroupRoot.GeoIPOverrideListEntries.Update(v)), values);
				// ResetOnSuccess is the only bool setting. It goes through VisitBoolProperty with
				// a LensPropBool, which takes only the owner type as a type argument.
				propertyVisitor.VisitBoolProperty<SettingsConfigurationRoot>(currentGroup, currentGroupRoot, LensPropBool<SettingsConfigurationRoot>.Create(currentGroupRoot, nameof(currentGroupRoot.ResetOnSuccess), getter: () => currentGroupRoot.ResetOnSuccess.Value, setter: v => currentGroupRoot.ResetOnSuccess.Update(v)), values);
				// DetectorInfos is the one keyed collection whose key type is string; every other
				// keyed collection here is keyed by Guid. The third type argument therefore has to
				// match the collection's actual key.
				propertyVisitor.VisitShapeKeyedCollectionProperty<SettingsConfigurationRoot, Common.DetectorInfo, string>(currentGroup, currentGroupRoot, LensPropShapeKeyedCollection<SettingsConfigurationRoot, Common.DetectorInfo, string>.Create(currentGroupRoot, nameof(currentGroupRoot.DetectorInfos), getter: () => currentGroupRoot.DetectorInfos.Value, setter: v => currentGroupRoot.DetectorInfos.Update(v)), values);
				// Single-object settings use LensPropShape, which also receives a stubGetter. Each
				// stubGetter returns whatever CreateBlankSlate of the matching settings type
				// produces, giving the lens a blank value of the right type alongside the real
				// one.
				propertyVisitor.VisitShapeProperty<SettingsConfigurationRoot, Common.MaxMindSettings>(currentGroup, currentGroupRoot, LensPropShape<SettingsConfigurationRoot, Common.MaxMindSettings>.Create(currentGroupRoot, nameof(currentGroupRoot.MaxMindSettings), getter: () => currentGroupRoot.MaxMindSettings.Value, setter: v => currentGroupRoot.MaxMindSettings.Update(v), stubGetter: () => Common.MaxMindSettings.CreateBlankSlate()), values);
				propertyVisitor.VisitShapeProperty<SettingsConfigurationRoot, Common.DetectorSettings>(currentGroup, currentGroupRoot, LensPropShape<SettingsConfigurationRoot, Common.DetectorSettings>.Create(currentGroupRoot, nameof(currentGroupRoot.DetectorSettings), getter: () => currentGroupRoot.DetectorSettings.Value, setter: v => currentGroupRoot.DetectorSettings.Update(v), stubGetter: () => Common.DetectorSettings.CreateBlankSlate()), values);
				propertyVisitor.VisitShapeKeyedCollectionProperty<SettingsConfigurationRoot, Common.RuleInfo, Guid>(currentGroup, currentGroupRoot, LensPropShapeKeyedCollection<SettingsConfigurationRoot, Common.RuleInfo, Guid>.Create(currentGroupRoot, nameof(currentGroupRoot.Rules), getter: () => currentGroupRoot.Rules.Value, setter: v => currentGroupRoot.Rules.Update(v)), values);
				propertyVisitor.VisitShapeKeyedCollectionProperty<SettingsConfigurationRoot, Common.RuleGroupInfo, Guid>(currentGroup, currentGroupRoot, LensPropShapeKeyedCollection<SettingsConfigurationRoot, Common.RuleGroupInfo, Guid>.Create(currentGroupRoot, nameof(currentGroupRoot.RuleGroups), getter: () => currentGroupRoot.RuleGroups.Value, setter: v => currentGroupRoot.RuleGroups.Update(v)), values);
				// BlockingProvider is handed over as a plain string through VisitStringProperty.
				propertyVisitor.VisitStringProperty<SettingsConfigurationRoot>(currentGroup, currentGroupRoot, LensPropString<SettingsConfigurationRoot>.Create(currentGroupRoot, nameof(currentGroupRoot.BlockingProvider), getter: () => currentGroupRoot.BlockingProvider.Value, setter: v => currentGroupRoot.BlockingProvider.Update(v)), values);
				// GlobalBlockListDays is held as a long and visited with VisitLongProperty. This
				// code applies no range check to values read or written through the lens.
				propertyVisitor.VisitLongProperty<SettingsConfigurationRoot>(currentGroup, currentGroupRoot, LensPropLong<SettingsConfigurationRoot>.Create(currentGroupRoot, nameof(currentGroupRoot.GlobalBlockListDays), getter: () => currentGroupRoot.GlobalBlockListDays.Value, setter: v => currentGroupRoot.GlobalBlockListDays.Update(v)), values);
				propertyVisitor.VisitShapeProperty<SettingsConfigurationRoot, Common.SMTPSettings>(currentGroup, currentGroupRoot, LensPropShape<SettingsConfigurationRoot, Common.SMTPSettings>.Create(currentGroupRoot, nameof(currentGroupRoot.SMTPSettings), getter: () => currentGroupRoot.SMTPSettings.Value, setter: v => currentGroupRoot.SMTPSettings.Update(v), stubGetter: () => Common.SMTPSettings.CreateBlankSlate()), values);
				// The property is named ReportRecipient while its type is ReportRecipients, and
				// each spelling is used exactly as written, in nameof and in the type arguments
				// respectively.
				propertyVisitor.VisitShapeProperty<SettingsConfigurationRoot, Common.ReportRecipients>(currentGroup, currentGroupRoot, LensPropShape<SettingsConfigurationRoot, Common.ReportRecipients>.Create(currentGroupRoot, nameof(currentGroupRoot.ReportRecipient), getter: () => currentGroupRoot.ReportRecipient.Value, setter: v => currentGroupRoot.ReportRecipient.Update(v), stubGetter: () => Common.ReportRecipients.CreateBlankSlate()), values);
				propertyVisitor.VisitShapeProperty<SettingsConfigurationRoot, Common.DistributedBlockSettings>(currentGroup, currentGroupRoot, LensPropShape<SettingsConfigurationRoot, Common.DistributedBlockSettings>.Create(currentGroupRoot, nameof(currentGroupRoot.DistributedBlocks), getter: () => currentGroupRoot.DistributedBlocks.Value, setter: v => currentGroupRoot.DistributedBlocks.Update(v), stubGetter: () => Common.DistributedBlockSettings.CreateBlankSlate()), values);
				propertyVisitor.VisitShapeProperty<SettingsConfigurationRoot, Common.SharedBlockSettings>(currentGroup, currentGroupRoot, LensPropShape<SettingsConfigurationRoot, Common.SharedBlockSettings>.Create(currentGroupRoot, nameof(currentGroupRoot.SharedBlocks), getter: () => currentGroupRoot.SharedBlocks.Value, setter: v => currentGroupRoot.SharedBlocks.Update(v), stubGetter: () => Common.SharedBlockSettings.CreateBlankSlate()), values);
				propertyVisitor.VisitShapeProperty<SettingsConfigurationRoot, Common.LocalNetwork>(currentGroup, currentGroupRoot, LensPropShape<SettingsConfigurationRoot, Common.LocalNetwork>.Create(currentGroupRoot, nameof(currentGroupRoot.LocalNetwork), getter: () => currentGroupRoot.LocalNetwork.Value, setter: v => currentGroupRoot.LocalNetwork.Update(v), stubGetter: () => Common.LocalNetwork.CreateBlankSlate()), values);
				// AccountIPLists is the last setting visited. A new setting on the root is visited
				// in the full walk only if a call is added to this list, and by name only if a
				// matching branch is added to VisitSpecificProperty.
				propertyVisitor.VisitShapeKeyedCollectionProperty<SettingsConfigurationRoot, Common.AccountIPList, Guid>(currentGroup, currentGroupRoot, LensPropShapeKeyedCollection<SettingsConfigurationRoot, Common.AccountIPList, Guid>.Create(currentGroupRoot, nameof(currentGroupRoot.AccountIPLists), getter: () => currentGroupRoot.AccountIPLists.Value, setter: v => currentGroupRoot.AccountIPLists.Update(v)), values);
			}
		}

		/// <summary>
		/// Visits just one setting chosen by name, building the same lens that VisitProperties
		/// builds for that setting. For example, "Rules" fails the earlier comparisons, matches the
		/// Rules branch, and triggers a call to VisitShapeKeyedCollectionProperty with a RuleInfo
		/// lens keyed by Guid. By contrast, "rules" or an unknown name matches nothing, and the
		/// visitor is never called.
		/// </summary>
		public void VisitSpecificProperty(IBlipDataGroup currentGroup, string propertyName, IBlipDataGroupPropertyVisitorDispatcher propertyVisitor, IBlipDataGroupPropertyVisitorDispatcherModelValues? values)
		{
			// Uses the same "as" cast as VisitProperties: any other group type gives null, and the
			// method then does nothing.
			var currentGroupRoot = currentGroup as SettingsConfigurationRoot;

			if (currentGroupRoot != null)
			{
				// one of the top level items and has type ImmutableDictionary<Guid, Safelist>
				if (propertyName == nameof(currentGroupRoot.Safelists))
				{
					// Names are compared with string ==, which is ordinal and case-sensitive. A
					// null propertyName equals none of the nameof constants, so it falls through
					// every branch.
					propertyVisitor.VisitShapeKeyedCollectionProperty<SettingsConfigurationRoot, Common.Safelist, Guid>(currentGroup, currentGroupRoot, LensPropShapeKeyedCollection<SettingsConfigurationRoot, Common.Safelist, Guid>.Create(currentGroupRoot, nameof(currentGroupRoot.Safelists), getter: () => currentGroupRoot.Safelists.Value, setter: v => currentGroupRoot.Safelists.Update(v)), values);
				}
				else if (propertyName == nameof(currentGroupRoot.SafelistEntries))
				{
					propertyVisitor.VisitShapeKeyedCollectionProperty<SettingsConfigurationRoot, Common.SafelistEntry, Guid>(currentGroup, currentGroupRoot, LensPropShapeKeyedCollection<SettingsConfigurationRoot, Common.SafelistEntry, Guid>.Create(currentGroupRoot, nameof(currentGroupRoot.SafelistEntries), getter: () => currentGroupRoot.SafelistEntries.Value, setter: v => currentGroupRoot.SafelistEntries.Update(v)), values);
				}
				else if (propertyName == nameof(currentGroupRoot.Blocklists))
				{
					propertyVisitor.VisitShapeKeyedCollectionProperty<SettingsConfigurationRoot, Common.Blocklist, Guid>(currentGroup, currentGroupRoot, LensPropShapeKeyedCollection<SettingsConfigurationRoot, Common.Blocklist, Guid>.Create(currentGroupRoot, nameof(currentGroupRoot.Blocklists), getter: () => currentGroupRoot.Blocklists.Value, setter: v => currentGroupRoot.Blocklists.Update(v)), values);
				}
				else if (propertyName == nameof(currentGroupRoot.BlocklistEntries))
				{
					propertyVisitor.VisitShapeKeyedCollectionProperty<SettingsConfigurationRoot, Common.BlocklistEntry, Guid>(currentGroup, currentGroupRoot, LensPropShapeKeyedCollection<SettingsConfigurationRoot, Common.BlocklistEntry, Guid>.Create(currentGroupRoot, nameof(currentGroupRoot.BlocklistEntries), getter: () => currentGroupRoot.BlocklistEntries.Value, setter: v => currentGroupRoot.BlocklistEntries.Update(v)), values);
				}
				else if (propertyName == nameof(currentGroupRoot.GeoIPOverrideLists))
				{
					propertyVisitor.VisitShapeKeyedCollectionProperty<SettingsConfigurationRoot, Common.GeoIPOverrideList, Guid>(currentGroup, currentGroupRoot, LensPropShapeKeyedCollection<SettingsConfigurationRoot, Common.GeoIPOverrideList, Guid>.Create(currentGroupRoot, nameof(currentGroupRoot.GeoIPOverrideLists), getter: () => currentGroupRoot.GeoIPOverrideLists.Value, setter: v => currentGroupRoot.GeoIPOverrideLists.Update(v)), values);
				}
				else if (propertyName == nameof(currentGroupRoot.GeoIPOverrideListEntries))
				{
					propertyVisitor.VisitShapeKeyedCollectionProperty<SettingsConfigurationRoot, Common.GeoIPOverrideListEntry, Guid>(currentGroup, currentGroupRoot, LensPropShapeKeyedCollection<SettingsConfigurationRoot, Common.GeoIPOverrideListEntry, Guid>.Create(currentGroupRoot, nameof(currentGroupRoot.GeoIPOverrideListEntries), getter: () => currentGroupRoot.GeoIPOverrideListEntries.Value, setter: v => currentGroupRoot.GeoIPOverrideListEntries.Update(v)), values);
				}
				else if (propertyName == nameof(currentGroupRoot.ResetOnSuccess))
				{
					// Only the matching branch runs, so a known name produces exactly one visitor
					// call. The branches are tested top to bottom in the same order as the calls
					// in VisitProperties.
					propertyVisitor.VisitBoolProperty<SettingsConfigurationRoot>(currentGroup, currentGroupRoot, LensPropBool<SettingsConfigurationRoot>.Create(currentGroupRoot, nameof(currentGroupRoot.ResetOnSuccess), getter: () => currentGroupRoot.ResetOnSuccess.Value, setter: v => currentGroupRoot.ResetOnSuccess.Update(v)), values);
				}
				else if (propertyName == nameof(currentGroupRoot.DetectorInfos))
				{
					// The lens arguments in each branch duplicate the corresponding line in
					// VisitProperties, including the string key type for DetectorInfos. Editing
					// one copy without the other would make the two visiting paths disagree.
					propertyVisitor.VisitShapeKeyedCollectionProperty<SettingsConfigurationRoot, Common.DetectorInfo, string>(currentGroup, currentGroupRoot, LensPropShapeKeyedCollection<SettingsConfigurationRoot, Common.DetectorInfo, string>.Create(currentGroupRoot, nameof(currentGroupRoot.DetectorInfos), getter: () => currentGroupRoot.DetectorInfos.Value, setter: v => currentGroupRoot.DetectorInfos.Update(v)), values);
				}
				else if (propertyName == nameof(currentGroupRoot.MaxMindSettings))
				{
					// Shape branches also pass the stubGetter, so a visitor reached by name gets
					// the same blank-object factory as one reached through the full walk.
					propertyVisitor.VisitShapeProperty<SettingsConfigurationRoot, Common.MaxMindSettings>(currentGroup, currentGroupRoot, LensPropShape<SettingsConfigurationRoot, Common.MaxMindSettings>.Create(currentGroupRoot, nameof(currentGroupRoot.MaxMindSettings), getter: () => currentGroupRoot.MaxMindSettings.Value, setter: v => currentGroupRoot.MaxMindSettings.Update(v), stubGetter: () => Common.MaxMindSettings.CreateBlankSlate()), values);
				}
				else if (propertyName == nameof(currentGroupRoot.DetectorSettings))
				{
					propertyVisitor.VisitShapeProperty<SettingsConfigurationRoot, Common.DetectorSettings>(currentGroup, currentGroupRoot, LensPropShape<SettingsConfigurationRoot, Common.DetectorSettings>.Create(currentGroupRoot, nameof(currentGroupRoot.DetectorSettings), getter: () => currentGroupRoot.DetectorSettings.Value, setter: v => currentGroupRoot.DetectorSettings.Update(v), stubGetter: () => Common.DetectorSettings.CreateBlankSlate()), values);
				}
				else if (propertyName == nameof(currentGroupRoot.Rules))
				{
					propertyVisitor.VisitShapeKeyedCollectionProperty<SettingsConfigurationRoot, Common.RuleInfo, Guid>(currentGroup, currentGroupRoot, LensPropShapeKeyedCollection<SettingsConfigurationRoot, Common.RuleInfo, Guid>.Create(currentGroupRoot, nameof(currentGroupRoot.Rules), getter: () => currentGroupRoot.Rules.Value, setter: v => currentGroupRoot.Rules.Update(v)), values);
				}
				else if (propertyName == nameof(currentGroupRoot.RuleGroups))
				{
					propertyVisitor.VisitShapeKeyedCollectionProperty<SettingsConfigurationRoot, Common.RuleGroupInfo, Guid>(currentGroup, currentGroupRoot, LensPropShapeKeyedCollection<SettingsConfigurationRoot, Common.RuleGroupInfo, Guid>.Create(currentGroupRoot, nameof(currentGroupRoot.RuleGroups), getter: () => currentGroupRoot.RuleGroups.Value, setter: v => currentGroupRoot.RuleGroups.Update(v)), values);
				}
				else if (propertyName == nameof(currentGroupRoot.BlockingProvider))
				{
					propertyVisitor.VisitStringProperty<SettingsConfigurationRoot>(currentGroup, currentGroupRoot, LensPropString<SettingsConfigurationRoot>.Create(currentGroupRoot, nameof(currentGroupRoot.BlockingProvider), getter: () => currentGroupRoot.BlockingProvider.Value, setter: v => currentGroupRoot.BlockingProvider.Update(v)), values);
				}
				else if (propertyName == nameof(currentGroupRoot.GlobalBlockListDays))
				{
					// GlobalBlockListDays reaches the visitor as a long here, just as it does in
					// the full walk.
					propertyVisitor.VisitLongProperty<SettingsConfigurationRoot>(currentGroup, currentGroupRoot, LensPropLong<SettingsConfigurationRoot>.Create(currentGroupRoot, nameof(currentGroupRoot.GlobalBlockListDays), getter: () => currentGroupRoot.GlobalBlockListDays.Value, setter: v => currentGroupRoot.GlobalBlockListDays.Update(v)), values);
				}
				else if (propertyName == nameof(currentGroupRoot.SMTPSettings))
				{
					propertyVisitor.VisitShapeProperty<SettingsConfigurationRoot, Common.SMTPSettings>(currentGroup, currentGroupRoot, LensPropShape<SettingsConfigurationRoot, Common.SMTPSettings>.Create(currentGroupRoot, nameof(currentGroupRoot.SMTPSettings), getter: () => currentGroupRoot.SMTPSettings.Value, setter: v => currentGroupRoot.SMTPSettings.Update(v), stubGetter: () => Common.SMTPSettings.CreateBlankSlate()), values);
				}
				else if (propertyName == nameof(currentGroupRoot.ReportRecipient))
				{
					propertyVisitor.VisitShapeProperty<SettingsConfigurationRoot, Common.ReportRecipients>(currentGroup, currentGroupRoot, LensPropShape<SettingsConfigurationRoot, Common.ReportRecipients>.Create(currentGroupRoot, nameof(currentGroupRoot.ReportRecipient), getter: () => currentGroupRoot.ReportRecipient.Value, setter: v => currentGroupRoot.ReportRecipient.Update(v), stubGetter: () => Common.ReportRecipients.CreateBlankSlate()), values);
				}
				else if (propertyName == nameof(currentGroupRoot.DistributedBlocks))
				{
					propertyVisitor.VisitShapeProperty<SettingsConfigurationRoot, Common.DistributedBlockSettings>(currentGroup, currentGroupRoot, LensPropShape<SettingsConfigurationRoot, Common.DistributedBlockSettings>.Create(currentGroupRoot, nameof(currentGroupRoot.DistributedBlocks), getter: () => currentGroupRoot.DistributedBlocks.Value, setter: v => currentGroupRoot.DistributedBlocks.Update(v), stubGetter: () => Common.DistributedBlockSettings.CreateBlankSlate()), values);
				}
				else if (propertyName == nameof(currentGroupRoot.SharedBlocks))
				{
					propertyVisitor.VisitShapeProperty<SettingsConfigurationRoot, Common.SharedBlockSettings>(currentGroup, currentGroupRoot, LensPropShape<SettingsConfigurationRoot, Common.SharedBlockSettings>.Create(currentGroupRoot, nameof(currentGroupRoot.SharedBlocks), getter: () => currentGroupRoot.SharedBlocks.Value, setter: v => currentGroupRoot.SharedBlocks.Update(v), stubGetter: () => Common.SharedBlockSettings.CreateBlankSlate()), values);
				}
				else if (propertyName == nameof(currentGroupRoot.LocalNetwork))
				{
					propertyVisitor.VisitShapeProperty<SettingsConfigurationRoot, Common.LocalNetwork>(currentGroup, currentGroupRoot, LensPropShape<SettingsConfigurationRoot, Common.LocalNetwork>.Create(currentGroupRoot, nameof(currentGroupRoot.LocalNetwork), getter: () => currentGroupRoot.LocalNetwork.Value, setter: v => currentGroupRoot.LocalNetwork.Update(v), stubGetter: () => Common.LocalNetwork.CreateBlankSlate()), values);
				}
				else if (propertyName == nameof(currentGroupRoot.AccountIPLists))
				{
					// This is the final branch. A name that matches none of the twenty branches,
					// including a property name from an unrelated group, leaves the visitor
					// untouched, and because the method returns void, nothing reports the miss to
					// the caller.
					propertyVisitor.VisitShapeKeyedCollectionProperty<SettingsConfigurationRoot, Common.AccountIPList, Guid>(currentGroup, currentGroupRoot, LensPropShapeKeyedCollection<SettingsConfigurationRoot, Common.AccountIPList, Guid>.Create(currentGroupRoot, nameof(currentGroupRoot.AccountIPLists), getter: () => currentGroupRoot.AccountIPLists.Value, setter: v => currentGroupRoot.AccountIPLists.Update(v)), values);
				}
			}
		}
	}
}
