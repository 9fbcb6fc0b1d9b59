/*
 * Exposes the properties of a SettingsConfigurationRoot to a property visitor, one property at a
 * time. For each property it builds a lens object carrying the owning root, the property name, a
 * getter that reads the property's current Value, and a setter that passes a new value to its
 * Update method. Nested shape properties also get a factory for a blank instance. The lens goes to
 * the typed Visit method that matches the property's kind, along with the group and the values
 * argument. The root reports no subgroups, and the class holds no fields, so its single shared
 * instance can serve every caller.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using Obvilin.Service.Shared.BlipData;
using Obvilin.BlipData.Common;
using Obvilin.Service.Shared;

namespace Obvilin.BlipData.ObvilinService.Hoster
{
        /// <summary>
        /// Dispatcher for groups that are SettingsConfigurationRoot instances; any other group type
        /// passed to its methods produces no visits and no subgroups.
        /// </summary>
        internal class SettingsConfigurationRootVisitorDispatcher : IBlipDataGroupVisitorDispatcher
    {
        /// <summary>
        /// Shared instance created once when the type initializes; since the class keeps no state,
        /// callers can reuse it instead of constructing new dispatchers.
        /// </summary>
        public static SettingsConfigurationRootVisitorDispatcher VisitorDispatcher { get; } = new SettingsConfigurationRootVisitorDispatcher();

        /// <summary>
        /// Returns null for every group and name, so a lookup of any subgroup path below this root
        /// finds nothing, whatever the caller asks for.
        /// </summary>
        public (IHasGroupPath group, IBlipDataGroupVisitorDispatcher dispatcher)? FindSubGroup(IHasGroupPath currentGroup, string group)
        {
            return null;
        }
        /// <summary>
        /// Iterator that ends without yielding, so enumerating the subgroups of this root always
        /// produces an empty sequence.
        /// </summary>
        public IEnumerable<(IHasGroupPath group, IBlipDataGroupVisitorDispatcher dispatcher)> EnumerateSubGroups(IHasGroupPath currentGroup)
        {
            if (currentGroup is SettingsConfigurationRoot d) {}

            yield break;
        }
        /// <summary>
        /// Visits all sixteen root properties in a fixed order, each with a freshly built lens, so
        /// the visitor sees the same sequence on every call.
        /// </summary>
        public void VisitProperties(IHasGroupPath currentGroup, IBlipDataGroupPropertyVisitorDispatcher propertyVisitor, IBlipDataGroupPropertyVisitorDispatcherModelValues values)
        {
            // The pattern test both filters and binds: a group of another type falls through and
            // nothing is visited, while a match gives the lenses a typed reference to read and
            // update.
            if (currentGroup is SettingsConfigurationRoot p) {
                // Keyed collections are read and written whole as an ImmutableDictionary keyed by
                // Guid; the setter lambda replaces the entire dictionary through Update rather
                // than editing single entries.
                propertyVisitor.VisitShapeKeyedCollectionProperty(currentGroup, p, LensPropShapeKeyedCollection<SettingsConfigurationRoot, Safelist, System.Guid>.Create(p, "Safelists", () => p.Safelists.Value, (ImmutableDictionary<System.Guid, Safelist> v) => p.Safelists.Update(v)), values);
                propertyVisitor.VisitShapeKeyedCollectionProperty(currentGroup, p, LensPropShapeKeyedCollection<SettingsConfigurationRoot, SafelistEntry, System.Guid>.Create(p, "SafelistEntries", () => p.SafelistEntries.Value, (ImmutableDictionary<System.Guid, SafelistEntry> v) => p.SafelistEntries.Update(v)), values);
                propertyVisitor.VisitShapeKeyedCollectionProperty(currentGroup, p, LensPropShapeKeyedCollection<SettingsConfigurationRoot, Blocklist, System.Guid>.Create(p, "Blocklists", () => p.Blocklists.Value, (ImmutableDictionary<System.Guid, Blocklist> v) => p.Blocklists.Update(v)), values);
                propertyVisitor.VisitShapeKeyedCollectionProperty(currentGroup, p, LensPropShapeKeyedCollection<SettingsConfigurationRoot, BlocklistEntry, System.Guid>.Create(p, "BlocklistEntries", () => p.BlocklistEntries.Value, (ImmutableDictionary<System.Guid, BlocklistEntry> v) => p.BlocklistEntries.Update(v)), values);
                propertyVisitor.VisitShapeKeyedCollectionProperty(currentGroup, p, LensPropShapeKeyedCollection<SettingsConfigurationRoot, GeoIPOverrideList, System.Guid>.Create(p, "GeoIPOverrideLists", () => p.GeoIPOverrideLists.Value, (ImmutableDictionary<System.Guid, GeoIPOverrideList> v) => p.GeoIPOverrideLists.Update(v)), values);
                propertyVisitor.VisitShapeKeyedCollectionProperty(currentGroup, p, LensPropShapeKeyedCollection<SettingsConfigurationRoot, GeoIPOverrideListEntry, System.Guid>.Create(p, "GeoIPOverrideListEntries", () => p.GeoIPOverrideListEntries.Value, (ImmutableDictionary<System.Guid, GeoIPOverrideListEntry> v) => p.GeoIPOverrideListEntries.Update(v)), values);
                // The bool lens works with bool?, so the visitor can pass null through the setter
                // as well as true or false.
                propertyVisitor.VisitBoolProperty(currentGroup, p, LensPropBool<SettingsConfigurationRoot>.Create(p, "ResetOnSuccess", () => p.ResetOnSuccess.Value, (bool? v) => p.ResetOnSuccess.Update(v)), values);
                // Unlike the other keyed collections here, DetectorInfos is keyed by string rather
                // than Guid, so the lens type arguments differ for this one property.
                propertyVisitor.VisitShapeKeyedCollectionProperty(currentGroup, p, LensPropShapeKeyedCollection<SettingsConfigurationRoot, DetectorInfo, string>.Create(p, "DetectorInfos", () => p.DetectorInfos.Value, (ImmutableDictionary<string, DetectorInfo> v) => p.DetectorInfos.Update(v)), values);
                // Shape properties take a fifth argument, a factory that calls CreateBlankSlate;
                // the visitor receives it alongside the getter and setter for the nested settings
                // object.
                propertyVisitor.VisitShapeProperty(currentGroup, p, LensPropShape<SettingsConfigurationRoot, MaxMindSettings>.Create(p, "MaxMindSettings", () => p.MaxMindSettings.Value, (MaxMindSettings v) => p.MaxMindSettings.Update(v), () => MaxMindSettings.CreateBlankSlate()), values);
                propertyVisitor.VisitShapeProperty(currentGroup, p, LensPropShape<SettingsConfigurationRoot, DetectorSettings>.Create(p, "DetectorSettings", () => p.DetectorSettings.Value, (DetectorSettings v) => p.DetectorSettings.Update(v), () => DetectorSettings.CreateBlankSlate()), values);
                propertyVisitor.VisitShapeKeyedCollectionProperty(currentGroup, p, LensPropShapeKeyedCollection<SettingsConfigurationRoot, RuleInfo, System.Guid>.Create(p, "Rules", () => p.Rules.Value, (ImmutableDictionary<System.Guid, RuleInfo> v) => p.Rules.Update(v)), values);
                propertyVisitor.VisitShapeKeyedCollectionProperty(currentGroup, p, LensPropShapeKeyedCollection<SettingsConfigurationRoot, RuleGroupInfo, System.Guid>.Create(p, "RuleGroups", () => p.RuleGroups.Value, (ImmutableDictionary<System.Guid, RuleGroupInfo> v) => p.RuleGroups.Update(v)), values);
                // String property; the setter hands the visitor-supplied string straight to
                // Update.
                propertyVisitor.VisitStringProperty(currentGroup, p, LensPropString<SettingsConfigurationRoot>.Create(p, "BlockingProvider", () => p.BlockingProvider.Value, (string v) => p.BlockingProvider.Update(v)), values);
                // Numeric property held as long?, so the lens setter accepts null as well as any
                // long value.
                propertyVisitor.VisitLongProperty(currentGroup, p, LensPropLong<SettingsConfigurationRoot>.Create(p, "GlobalBlockListDays", () => p.GlobalBlockListDays.Value, (long? v) => p.GlobalBlockListDays.Update(v)), values);
                propertyVisitor.VisitShapeProperty(currentGroup, p, LensPropShape<SettingsConfigurationRoot, SMTPSettings>.Create(p, "SMTPSettings", () => p.SMTPSettings.Value, (SMTPSettings v) => p.SMTPSettings.Update(v), () => SMTPSettings.CreateBlankSlate()), values);
                // The visited name is "ReportRecipient" while the shape type is ReportRecipients;
                // the name string, not the type name, is what VisitSpecificProperty compares
                // against.
                propertyVisitor.VisitShapeProperty(currentGroup, p, LensPropShape<SettingsConfigurationRoot, ReportRecipients>.Create(p, "ReportRecipient", () => p.ReportRecipient.Value, (ReportRecipients v) => p.ReportRecipient.Update(v), () => ReportRecipients.CreateBlankSlate()), values);
            }
        }
        /// <summary>
        /// Visits at most one property, chosen by name, building the same lens that VisitProperties
        /// builds for that name. For example, "Rules" reaches the Guid-keyed RuleInfo collection,
        /// while an unknown name or an empty string leaves the visitor uncalled.
        /// </summary>
        public void VisitSpecificProperty(IHasGroupPath currentGroup, string propertyName, IBlipDataGroupPropertyVisitorDispatcher propertyVisitor, IBlipDataGroupPropertyVisitorDispatcherModelValues values)
        {
            // As in VisitProperties, a group that is not a SettingsConfigurationRoot produces no
            // visit at all, even when the name is valid.
            if (currentGroup is SettingsConfigurationRoot d) {
                // Names are compared with the string == operator, which is ordinal and
                // case-sensitive, so "safelists" does not match. Each branch name must equal the
                // name passed to Create in its lens; a property added to VisitProperties needs a
                // matching branch here.
                if (propertyName == "Safelists") {
                    propertyVisitor.VisitShapeKeyedCollectionProperty(currentGroup, d, LensPropShapeKeyedCollection<SettingsConfigurationRoot, Safelist, System.Guid>.Create(d, "Safelists", () => d.Safelists.Value, (ImmutableDictionary<System.Guid, Safelist> v) => d.Safelists.Update(v)), values);
                } else if (propertyName == "SafelistEntries") {
                    propertyVisitor.VisitShapeKeyedCollectionProperty(currentGroup, d, LensPropShapeKeyedCollection<SettingsConfigurationRoot, SafelistEntry, System.Guid>.Create(d, "SafelistEntries", () => d.SafelistEntries.Value, (ImmutableDictionary<System.Guid, SafelistEntry> v) => d.SafelistEntries.Update(v)), values);
                } else if (propertyName == "Blocklists") {
                    propertyVisitor.VisitShapeKeyedCollectionProperty(currentGroup, d, LensPropShapeKeyedCollection<SettingsConfigurationRoot, Blocklist, System.Guid>.Create(d, "Blocklists", () => d.Blocklists.Value, (ImmutableDictionary<System.Guid, Blocklist> v) => d.Blocklists.Update(v)), values);
                } else if (propertyName == "BlocklistEntries") {
                    propertyVisitor.VisitShapeKeyedCollectionProperty(currentGroup, d, LensPropShapeKeyedCollection<SettingsConfigurationRoot, BlocklistEntry, System.Guid>.Create(d, "BlocklistEntries", () => d.BlocklistEntries.Value, (ImmutableDictionary<System.Guid, BlocklistEntry> v) => d.BlocklistEntries.Update(v)), values);
                } else if (propertyName == "GeoIPOverrideLists") {
                    propertyVisitor.VisitShapeKeyedCollectionProperty(currentGroup, d, LensPropShapeKeyedCollection<SettingsConfigurationRoot, GeoIPOverrideList, System.Guid>.Create(d, "GeoIPOverrideLists", () => d.GeoIPOverrideLists.Value, (ImmutableDictionary<System.Guid, GeoIPOverrideList> v) => d.GeoIPOverrideLists.Update(v)), values);
                } else if (propertyName == "GeoIPOverrideListEntries") {
                    propertyVisitor.VisitShapeKeyedCollectionProperty(currentGroup, d, LensPropShapeKeyedCollection<SettingsConfigurationRoot, GeoIPOverrideListEntry, System.Guid>.Create(d, "GeoIPOverrideListEntries", () => d.GeoIPOverrideListEntries.Value, (ImmutableDictionary<System.Guid, GeoIPOverrideListEntry> v) => d.GeoIPOverrideListEntries.Update(v)), values);
                } else if (propertyName == "ResetOnSuccess") {
                    // Same nullable bool lens as the full visit, so a targeted visit and a full
                    // visit give the visitor identical access to ResetOnSuccess.
                    propertyVisitor.VisitBoolProperty(currentGroup, d, LensPropBool<SettingsConfigurationRoot>.Create(d, "ResetOnSuccess", () => d.ResetOnSuccess.Value, (bool? v) => d.ResetOnSuccess.Update(v)), values);
                } else if (propertyName == "DetectorInfos") {
                    // String-keyed collection; callers that address DetectorInfos entries work
                    // with string keys, not Guids.
                    propertyVisitor.VisitShapeKeyedCollectionProperty(currentGroup, d, LensPropShapeKeyedCollection<SettingsConfigurationRoot, DetectorInfo, string>.Create(d, "DetectorInfos", () => d.DetectorInfos.Value, (ImmutableDictionary<string, DetectorInfo> v) => d.DetectorInfos.Update(v)), values);
                } else if (propertyName == "MaxMindSettings") {
                    // Blank-slate factory is passed here too, so a targeted visit of a shape
                    // property receives the same CreateBlankSlate factory as a full visit.
                    propertyVisitor.VisitShapeProperty(currentGroup, d, LensPropShape<SettingsConfigurationRoot, MaxMindSettings>.Create(d, "MaxMindSettings", () => d.MaxMindSettings.Value, (MaxMindSettings v) => d.MaxMindSettings.Update(v), () => MaxMindSettings.CreateBlankSlate()), values);
                } else if (propertyName == "DetectorSettings") {
                    propertyVisitor.VisitShapeProperty(currentGroup, d, LensPropShape<SettingsConfigurationRoot, DetectorSettings>.Create(d, "DetectorSettings", () => d.DetectorSettings.Value, (DetectorSettings v) => d.DetectorSettings.Update(v), () => DetectorSettings.CreateBlankSlate()), values);
                } else if (propertyName == "Rules") {
                    propertyVisitor.VisitShapeKeyedCollectionProperty(currentGroup, d, LensPropShapeKeyedCollection<SettingsConfigurationRoot, RuleInfo, System.Guid>.Create(d, "Rules", () => d.Rules.Value, (ImmutableDictionary<System.Guid, RuleInfo> v) => d.Rules.Update(v)), values);
                } else if (propertyName == "RuleGroups") {
                    propertyVisitor.VisitShapeKeyedCollectionProperty(currentGroup, d, LensPropShapeKeyedCollection<SettingsConfigurationRoot, RuleGroupInfo, System.Guid>.Create(d, "RuleGroups", () => d.RuleGroups.Value, (ImmutableDictionary<System.Guid, RuleGroupInfo> v) => d.RuleGroups.Update(v)), values);
                } else if (propertyName == "BlockingProvider") {
                    propertyVisitor.VisitStringProperty(currentGroup, d, LensPropString<SettingsConfigurationRoot>.Create(d, "BlockingProvider", () => d.BlockingProvider.Value, (string v) => d.BlockingProvider.Update(v)), values);
                } else if (propertyName == "GlobalBlockListDays") {
                    // Nullable long lens; a null passed to the setter reaches
                    // GlobalBlockListDays.Update unchanged.
                    propertyVisitor.VisitLongProperty(currentGroup, d, LensPropLong<SettingsConfigurationRoot>.Create(d, "GlobalBlockListDays", () => d.GlobalBlockListDays.Value, (long? v) => d.GlobalBlockListDays.Update(v)), values);
                } else if (propertyName == "SMTPSettings") {
                    propertyVisitor.VisitShapeProperty(currentGroup, d, LensPropShape<SettingsConfigurationRoot, SMTPSettings>.Create(d, "SMTPSettings", () => d.SMTPSettings.Value, (SMTPSettings v) => d.SMTPSettings.Update(v), () => SMTPSettings.CreateBlankSlate()), values);
                } else if (propertyName == "ReportRecipient") {
                    // Last branch of the chain; no else follows, so a name that matches none of
                    // the sixteen branches ends the method silently.
                    propertyVisitor.VisitShapeProperty(currentGroup, d, LensPropShape<SettingsConfigurationRoot, ReportRecipients>.Create(d, "ReportRecipient", () => d.ReportRecipient.Value, (ReportRecipients v) => d.ReportRecipient.Update(v), () => ReportRecipients.CreateBlankSlate()), values);
                }   
            }
        }
    }
}
