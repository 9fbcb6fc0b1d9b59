/*
 * Describes three shapes in a tree of client-side data through IHasGroupPath. Each shape reports
 * its item names, property names, child groups and the element types of its keyed collections, and
 * can build a fresh empty copy of itself. ConfigurationRoot holds no properties of its own and
 * yields Settings and Requirements as child groups, so a walk from it reaches
 * SettingsConfigurationRoot. The other two shapes yield no subgroups. Each class hands visitors to
 * a static dispatcher tied to its own type, and all three report false for AllowedDuringSetup.
 */
#pragma warning disable

using Obvilin.Service.Shared;
using Obvilin.Service.Shared.BlipData;
using System;
using System.Collections.Generic;

namespace Obvilin.BlipData.ObvilinService.Client
{
    #region Universe definition : s
    /// <summary>
    /// Group with no subgroups: one Guid-keyed collection of connected tags plus three single
    /// current values.
    /// </summary>
    public class NodeEnvironmentBasicRoot : IHasGroupPath, IHasValueHolder
    {
        public BlipClientKeyedCollection<global::Obvilin.BlipData.Common.ConnectedTag,System.Guid> ConnectedTags
        {
            get;
        }
        public ICurrentValue<System.Guid?> LicenseGroupID
        {
            get;
        }
        public ICurrentValue<string> EffectiveAccountWideName
        {
            get;
        }
        public ICurrentValue<bool?> DisableLoopbackConnectionWhenAccountAssociated
        {
            get;
        }
        /// <summary>
        /// Starts as the root path; a populated tree sets each group's own path
        /// (HasGroupPathPopulator).
        /// </summary>
        GroupPath IHasGroupPath.GroupPath { get; } = GroupPath.Root;
        /// <summary>
        /// Each name matches a property name, in declaration order. EnumerateProperties returns the
        /// same four names because every item here is a direct property rather than a subgroup, so
        /// a new property needs an entry in both lists.
        /// </summary>
        IEnumerable<string> IHasGroupPath.EnumerateSubItems()
        {
            yield return "ConnectedTags";
            yield return "LicenseGroupID";
            yield return "EffectiveAccountWideName";
            yield return "DisableLoopbackConnectionWhenAccountAssociated";
        }
        IEnumerable<string> IHasGroupPath.EnumerateProperties()
        {
            yield return "ConnectedTags";
            yield return "LicenseGroupID";
            yield return "EffectiveAccountWideName";
            yield return "DisableLoopbackConnectionWhenAccountAssociated";
        }
        /// <summary>
        /// Empty, so a walk of the tree stops at this group.
        /// </summary>
        IEnumerable<IHasGroupPath> IHasGroupPath.EnumerateSubGroups()
        {
            return Array.Empty<IHasGroupPath>();
        }
        /// <summary>
        /// Only ConnectedTag is listed because it is the only collection element type here; the
        /// types of the three current values are not reported.
        /// </summary>
        IEnumerable<Type> IHasGroupPath.EnumerateRelatedShapes()
        {
            yield return typeof(global::Obvilin.BlipData.Common.ConnectedTag);
        }
        /// <summary>
        /// Builds a new instance instead of copying this one, so the result carries none of this
        /// group's values.
        /// </summary>
        IHasGroupPath IHasGroupPath.CreateClean()
        {
            return new NodeEnvironmentBasicRoot();
        }
        bool IHasGroupPath.AllowedDuringSetup => false;
        /// <summary>
        /// Implemented explicitly, so callers reach it only through an IHasValueHolder reference,
        /// unlike the public ValueHolder on SettingsConfigurationRoot.
        /// </summary>
        IValueHolder IHasValueHolder.ValueHolder { get; }
        /// <summary>
        /// Every read returns the static dispatcher of the matching dispatcher type, so all
        /// instances share one dispatcher.
        /// </summary>
        public IBlipDataGroupVisitorDispatcher VisitorDispatcher { get => NodeEnvironmentBasicRootVisitorDispatcher.VisitorDispatcher; }
    }
    #endregion
    #region Universe definition : s
    /// <summary>
    /// Pure container: it has no values or collections, only the two child groups that follow.
    /// </summary>
    public class ConfigurationRoot : IHasGroupPath
    {
        public SettingsConfigurationRoot Settings { get; }
        public RequirementsConfigurationRoot Requirements { get; }
        GroupPath IHasGroupPath.GroupPath { get; } = GroupPath.Root;
        /// <summary>
        /// Item names list properties and subgroups together. Here 2 items = 0 properties + 2
        /// subgroups, while NodeEnvironmentBasicRoot has 4 items = 4 properties + 0 subgroups.
        /// </summary>
        IEnumerable<string> IHasGroupPath.EnumerateSubItems()
        {
            yield return "Settings";
            yield return "Requirements";
        }
        /// <summary>
        /// Empty because Settings and Requirements are reported as subgroups, not as properties.
        /// </summary>
        IEnumerable<string> IHasGroupPath.EnumerateProperties()
        {
            return Array.Empty<string>();
        }
        /// <summary>
        /// Yields the child group objects in the same order as their names in EnumerateSubItems.
        /// </summary>
        IEnumerable<IHasGroupPath> IHasGroupPath.EnumerateSubGroups()
        {
            yield return this.Settings;
            yield return this.Requirements;
        }
        /// <summary>
        /// Empty because this group owns no keyed collection; related shapes of the children come
        /// from walking into them.
        /// </summary>
        IEnumerable<Type> IHasGroupPath.EnumerateRelatedShapes()
        {
            return Array.Empty<Type>();
        }
        IHasGroupPath IHasGroupPath.CreateClean()
        {
            return new ConfigurationRoot();
        }
        bool IHasGroupPath.AllowedDuringSetup => false;
        public IBlipDataGroupVisitorDispatcher VisitorDispatcher { get => ConfigurationRootVisitorDispatcher.VisitorDispatcher; }
    }
    #endregion
    #region Universe definition : s
    /// <summary>
    /// Group with no subgroups holding the list, rule, detector and notification settings, kept as
    /// keyed collections and single current values.
    /// </summary>
    public class SettingsConfigurationRoot : IHasGroupPath, IHasValueHolder
    {
        public BlipClientKeyedCollection<global::Obvilin.BlipData.Common.Safelist,System.Guid> Safelists
        {
            get;
        }
        public BlipClientKeyedCollection<global::Obvilin.BlipData.Common.SafelistEntry,System.Guid> SafelistEntries
        {
            get;
        }
        public BlipClientKeyedCollection<global::Obvilin.BlipData.Common.Blocklist,System.Guid> Blocklists
        {
            get;
        }
        public BlipClientKeyedCollection<global::Obvilin.BlipData.Common.BlocklistEntry,System.Guid> BlocklistEntries
        {
            get;
        }
        public BlipClientKeyedCollection<global::Obvilin.BlipData.Common.GeoIPOverrideList,System.Guid> GeoIPOverrideLists
        {
            get;
        }
        public BlipClientKeyedCollection<global::Obvilin.BlipData.Common.GeoIPOverrideListEntry,System.Guid> GeoIPOverrideListEntries
        {
            get;
        }
        public ICurrentValue<bool?> ResetOnSuccess
        {
            get;
        }
        /// <summary>
        /// Keyed by string, while every other collection in this class is keyed by Guid.
        /// </summary>
        public BlipClientKeyedCollection<global::Obvilin.BlipData.Common.DetectorInfo,string> DetectorInfos
        {
            get;
        }
        public ICurrentValue<global::Obvilin.BlipData.Common.MaxMindSettings> MaxMindSettings
        {
            get;
        }
        public ICurrentValue<global::Obvilin.BlipData.Common.DetectorSettings> DetectorSettings
        {
            get;
        }
        public BlipClientKeyedCollection<global::Obvilin.BlipData.Common.RuleInfo,System.Guid> Rules
        {
            get;
        }
        public BlipClientKeyedCollection<global::Obvilin.BlipData.Common.RuleGroupInfo,System.Guid> RuleGroups
        {
            get;
        }
        public ICurrentValue<string> BlockingProvider
        {
            get;
        }
        public ICurrentValue<long?> GlobalBlockListDays
        {
            get;
        }
        public ICurrentValue<global::Obvilin.BlipData.Common.SMTPSettings> SMTPSettings
        {
            get;
        }
        public ICurrentValue<global::Obvilin.BlipData.Common.ReportRecipients> ReportRecipient
        {
            get;
        }
        GroupPath IHasGroupPath.GroupPath { get; } = GroupPath.Root;
        /// <summary>
        /// Sixteen names, one per property in declaration order; EnumerateProperties returns the
        /// identical list because this group has no subgroups.
        /// </summary>
        IEnumerable<string> IHasGroupPath.EnumerateSubItems()
        {
            yield return "Safelists";
            yield return "SafelistEntries";
            yield return "Blocklists";
            yield return "BlocklistEntries";
            yield return "GeoIPOverrideLists";
            yield return "GeoIPOverrideListEntries";
            yield return "ResetOnSuccess";
            yield return "DetectorInfos";
            yield return "MaxMindSettings";
            yield return "DetectorSettings";
            yield return "Rules";
            yield return "RuleGroups";
            yield return "BlockingProvider";
            yield return "GlobalBlockListDays";
            yield return "SMTPSettings";
            yield return "ReportRecipient";
        }
        IEnumerable<string> IHasGroupPath.EnumerateProperties()
        {
            yield return "Safelists";
            yield return "SafelistEntries";
            yield return "Blocklists";
            yield return "BlocklistEntries";
            yield return "GeoIPOverrideLists";
            yield return "GeoIPOverrideListEntries";
            yield return "ResetOnSuccess";
            yield return "DetectorInfos";
            yield return "MaxMindSettings";
            yield return "DetectorSettings";
            yield return "Rules";
            yield return "RuleGroups";
            yield return "BlockingProvider";
            yield return "GlobalBlockListDays";
            yield return "SMTPSettings";
            yield return "ReportRecipient";
        }
        IEnumerable<IHasGroupPath> IHasGroupPath.EnumerateSubGroups()
        {
            return Array.Empty<IHasGroupPath>();
        }
        /// <summary>
        /// Nine types, one for the element type of each keyed collection. Types held in current
        /// values, such as MaxMindSettings or SMTPSettings, are not listed.
        /// </summary>
        IEnumerable<Type> IHasGroupPath.EnumerateRelatedShapes()
        {
            yield return typeof(global::Obvilin.BlipData.Common.Safelist);
            yield return typeof(global::Obvilin.BlipData.Common.SafelistEntry);
            yield return typeof(global::Obvilin.BlipData.Common.Blocklist);
            yield return typeof(global::Obvilin.BlipData.Common.BlocklistEntry);
            yield return typeof(global::Obvilin.BlipData.Common.GeoIPOverrideList);
            yield return typeof(global::Obvilin.BlipData.Common.GeoIPOverrideListEntry);
            yield return typeof(global::Obvilin.BlipData.Common.DetectorInfo);
            yield return typeof(global::Obvilin.BlipData.Common.RuleInfo);
            yield return typeof(global::Obvilin.BlipData.Common.RuleGroupInfo);
        }
        /// <summary>
        /// A fresh instance with no state copied from this one.
        /// </summary>
        IHasGroupPath IHasGroupPath.CreateClean()
        {
            return new SettingsConfigurationRoot();
        }
        bool IHasGroupPath.AllowedDuringSetup => false;
        /// <summary>
        /// Public, so callers can read it without casting to IHasValueHolder.
        /// </summary>
        public IValueHolder ValueHolder { get; }
        /// <summary>
        /// Reads the static dispatcher of SettingsConfigurationRootVisitorDispatcher on each
        /// access, so all instances share one dispatcher.
        /// </summary>
        public IBlipDataGroupVisitorDispatcher VisitorDispatcher { get => SettingsConfigurationRootVisitorDispatcher.VisitorDispatcher; }
    }
    #endregion
}
