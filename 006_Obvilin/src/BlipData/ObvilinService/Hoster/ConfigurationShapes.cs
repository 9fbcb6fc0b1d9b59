/*
 * Declares three group shapes, for settings, requirements and status, that describe hosted
 * configuration and status data to generic code through IHasGroupPath. Each shape holds its data
 * in BlipHostedValue or BlipHostedKeyedCollection members, or in nested groups, and reports them
 * by name string. The two configuration roots hold their data directly and have no sub-groups.
 * StatusRoot holds only nested status groups and reports them as sub-groups instead of properties.
 * Each shape can return a fresh instance of itself and a static visitor dispatcher from a matching
 * dispatcher class.
 */
using System;
using System.Collections.Generic;
using Obvilin.Service.Shared;
using Obvilin.Service.Shared.BlipData;
using Obvilin.BlipData.Common;

namespace Obvilin.BlipData.ObvilinService.Hoster
{
    /// <summary>
    /// Groups the settings items. Its keyed collections name the element type first and the key
    /// type second, and all use Guid keys except DetectorInfos, which is keyed by String.
    /// </summary>
    public class SettingsConfigurationRoot : IHasGroupPath
    {
        /// <summary>
        /// Kept on the host only: the shape names its members through the hidden-strings table, so
        /// it cannot be snapshotted and is not among the synchronized items.
        /// </summary>
        public BlipHostedValue<Obvilin.BlipData.Common.LocalNetwork> LocalNetwork { get; } = new BlipHostedValue<Obvilin.BlipData.Common.LocalNetwork>(null);
        public BlipHostedKeyedCollection<Obvilin.BlipData.Common.Safelist, Guid> Safelists
        { get; }
        public BlipHostedKeyedCollection<Obvilin.BlipData.Common.SafelistEntry, Guid> SafelistEntries
        { get; }
        public BlipHostedKeyedCollection<Obvilin.BlipData.Common.Blocklist, Guid> Blocklists
        { get; }
        public BlipHostedKeyedCollection<Obvilin.BlipData.Common.BlocklistEntry, Guid> BlocklistEntries
        { get; }
        public BlipHostedKeyedCollection<Obvilin.BlipData.Common.GeoIPOverrideList, Guid> GeoIPOverrideLists
        { get; }
        public BlipHostedKeyedCollection<Obvilin.BlipData.Common.GeoIPOverrideListEntry, Guid> GeoIPOverrideListEntries
        { get; }
        /// <summary>
        /// Nullable, so an unset value stays distinct from false; GlobalBlockListDays uses Int64?
        /// the same way.
        /// </summary>
        public BlipHostedValue<Boolean?> ResetOnSuccess
        { get; }
        public BlipHostedKeyedCollection<Obvilin.BlipData.Common.DetectorInfo, String> DetectorInfos
        { get; }
        public BlipHostedValue<Obvilin.BlipData.Common.MaxMindSettings> MaxMindSettings
        { get; }
        public BlipHostedValue<Obvilin.BlipData.Common.DetectorSettings> DetectorSettings
        { get; }
        public BlipHostedKeyedCollection<Obvilin.BlipData.Common.RuleInfo, Guid> Rules
        { get; }
        public BlipHostedKeyedCollection<Obvilin.BlipData.Common.RuleGroupInfo, Guid> RuleGroups
        { get; }
        public BlipHostedValue<String> BlockingProvider
        { get; }
        public BlipHostedValue<Int64?> GlobalBlockListDays
        { get; }
        public BlipHostedValue<Obvilin.BlipData.Common.SMTPSettings> SMTPSettings
        { get; }
        public BlipHostedValue<Obvilin.BlipData.Common.ReportRecipients> ReportRecipient
        { get; }

        GroupPath IHasGroupPath.GroupPath { get; }

        /// <summary>
        /// The compiler does not tie these strings to the properties, so renaming a property means
        /// changing its string here too. LocalNetwork is left out, so sixteen of the seventeen
        /// members are listed.
        /// </summary>
        IEnumerable<String> IHasGroupPath.EnumerateSubItems()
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

        /// <summary>
        /// Yields the same sixteen names in the same order as EnumerateSubItems, because every item
        /// of this root is a direct property. Keep the two lists in step.
        /// </summary>
        IEnumerable<String> IHasGroupPath.EnumerateProperties()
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

        /// <summary>
        /// Every member of this root is a value or a collection, so there are no nested groups to
        /// walk.
        /// </summary>
        IEnumerable<IHasGroupPath> IHasGroupPath.EnumerateSubGroups()
        {
            return Array.Empty<IHasGroupPath>();
        }

        /// <summary>
        /// Lists only the element types of the nine keyed collections. Types held in single values,
        /// such as MaxMindSettings, DetectorSettings or SMTPSettings, are not reported here.
        /// </summary>
        IEnumerable<Type> IHasGroupPath.EnumerateRelatedShapes()
        {
            yield return typeof(Obvilin.BlipData.Common.Safelist);
            yield return typeof(Obvilin.BlipData.Common.SafelistEntry);
            yield return typeof(Obvilin.BlipData.Common.Blocklist);
            yield return typeof(Obvilin.BlipData.Common.BlocklistEntry);
            yield return typeof(Obvilin.BlipData.Common.GeoIPOverrideList);
            yield return typeof(Obvilin.BlipData.Common.GeoIPOverrideListEntry);
            yield return typeof(Obvilin.BlipData.Common.DetectorInfo);
            yield return typeof(Obvilin.BlipData.Common.RuleInfo);
            yield return typeof(Obvilin.BlipData.Common.RuleGroupInfo);
        }

        /// <summary>
        /// Returns a new instance instead of clearing this one, so the caller gets a separate shape
        /// and this instance's data is not touched.
        /// </summary>
        IHasGroupPath IHasGroupPath.CreateClean()
        {
            return new SettingsConfigurationRoot();
        }

        /// <summary>
        /// Reports false, so code that checks this flag treats the settings group as not usable
        /// during setup.
        /// </summary>
        bool IHasGroupPath.AllowedDuringSetup => false;

        /// <summary>
        /// Returns a static dispatcher from the companion class, so every instance of this shape
        /// shares one dispatcher.
        /// </summary>
        public Obvilin.Service.Shared.BlipData.IBlipDataGroupVisitorDispatcher VisitorDispatcher => SettingsConfigurationRootVisitorDispatcher.VisitorDispatcher;

    }

    /// <summary>
    /// Holds two capability collections keyed by String. Like the settings root, it has flat
    /// properties and no sub-groups.
    /// </summary>
    public class RequirementsConfigurationRoot : IHasGroupPath
    {
        public BlipHostedKeyedCollection<Obvilin.BlipData.Common.RequiredCapability, String> RequiredCapabilities
        { get; }
        public BlipHostedKeyedCollection<Obvilin.BlipData.Common.AdditionalCapability, String> AdditionalCapabilities
        { get; }

        GroupPath IHasGroupPath.GroupPath { get; }

        /// <summary>
        /// Both names match the property names exactly and are repeated in EnumerateProperties in
        /// the same order.
        /// </summary>
        IEnumerable<String> IHasGroupPath.EnumerateSubItems()
        {
            yield return "RequiredCapabilities";
            yield return "AdditionalCapabilities";
        }

        IEnumerable<String> IHasGroupPath.EnumerateProperties()
        {
            yield return "RequiredCapabilities";
            yield return "AdditionalCapabilities";
        }

        IEnumerable<IHasGroupPath> IHasGroupPath.EnumerateSubGroups()
        {
            return Array.Empty<IHasGroupPath>();
        }

        /// <summary>
        /// Reports the element types of both collections, one for each member.
        /// </summary>
        IEnumerable<Type> IHasGroupPath.EnumerateRelatedShapes()
        {
            yield return typeof(Obvilin.BlipData.Common.RequiredCapability);
            yield return typeof(Obvilin.BlipData.Common.AdditionalCapability);
        }

        IHasGroupPath IHasGroupPath.CreateClean()
        {
            return new RequirementsConfigurationRoot();
        }

        bool IHasGroupPath.AllowedDuringSetup => false;

        public Obvilin.Service.Shared.BlipData.IBlipDataGroupVisitorDispatcher VisitorDispatcher => RequirementsConfigurationRootVisitorDispatcher.VisitorDispatcher;

    }

    /// <summary>
    /// Has no values of its own. Each member is a nested status group, so EnumerateProperties
    /// returns nothing, while EnumerateSubItems and EnumerateSubGroups describe the same six
    /// members.
    /// </summary>
    public class StatusRoot : IHasGroupPath
    {
        public ContinuousBlocksStatusRoot ContinuousBlocks
        { get; }
        public GeoIPDatabaseStatusStatusRoot GeoIPDatabaseStatus
        { get; }
        public RelayLinkStatusRoot RelayLink
        { get; }
        public IPInfoStatusRoot IPInfo
        { get; }
        public GlobalBlockListInfoStatusRoot GlobalBlockListInfo
        { get; }
        public ReloadInfoStatusRoot ReloadInfo
        { get; }

        GroupPath IHasGroupPath.GroupPath { get; }

        /// <summary>
        /// The names follow the same order as the groups yielded by EnumerateSubGroups, so the nth
        /// name pairs with the nth group. Keep both in step when adding a status group.
        /// </summary>
        IEnumerable<String> IHasGroupPath.EnumerateSubItems()
        {
            yield return "ContinuousBlocks";
            yield return "GeoIPDatabaseStatus";
            yield return "RelayLink";
            yield return "IPInfo";
            yield return "GlobalBlockListInfo";
            yield return "ReloadInfo";
        }

        /// <summary>
        /// Returns empty because every member here is reached as a sub-group, not as a property.
        /// </summary>
        IEnumerable<String> IHasGroupPath.EnumerateProperties()
        {
            return Array.Empty<String>();
        }

        /// <summary>
        /// Yields the current member instances, not new ones, so a walker reaches the nested groups
        /// this root holds.
        /// </summary>
        IEnumerable<IHasGroupPath> IHasGroupPath.EnumerateSubGroups()
        {
            yield return this.ContinuousBlocks;
            yield return this.GeoIPDatabaseStatus;
            yield return this.RelayLink;
            yield return this.IPInfo;
            yield return this.GlobalBlockListInfo;
            yield return this.ReloadInfo;
        }

        /// <summary>
        /// Returns empty because this root owns no keyed collections whose element types it could
        /// report.
        /// </summary>
        IEnumerable<Type> IHasGroupPath.EnumerateRelatedShapes()
        {
            return Array.Empty<Type>();
        }

        /// <summary>
        /// Returns a new StatusRoot rather than resetting this one, leaving the current nested
        /// groups as they are.
        /// </summary>
        IHasGroupPath IHasGroupPath.CreateClean()
        {
            return new StatusRoot();
        }

        bool IHasGroupPath.AllowedDuringSetup => false;

        /// <summary>
        /// Like the configuration roots, it returns a shared static dispatcher, here from
        /// StatusRootVisitorDispatcher.
        /// </summary>
        public Obvilin.Service.Shared.BlipData.IBlipDataGroupVisitorDispatcher VisitorDispatcher => StatusRootVisitorDispatcher.VisitorDispatcher;

    }

}
