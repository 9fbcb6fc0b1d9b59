/*
 * Holds the top-level settings tree as twenty hosted members: ten keyed collections of list,
 * entry, detector, rule and account-IP records, and ten single hosted values for options such as
 * mail, blocking and network settings. It describes these members to the IBlipDataGroup machinery.
 * The explicit interface methods report the member names as both link targets and link keys, list
 * the record types the collections hold, and state that the group has no nested child groups.
 * Callers reach that metadata only through the interface, while the properties and
 * VisitorDispatcher are public.
 */
#nullable enable
using Obvilin.BlipData.Common;
using Obvilin.Service.Shared.BlipData;
using System;
using System.Collections.Generic;

namespace Obvilin.BlipData.ObvilinService.Hoster
{
    /// <summary>Defines the root of the IBlipDataGroup tree.</summary>
    public class SettingsConfigurationRoot : IBlipDataGroup
    {

        public BlipHostedKeyedCollection<Safelist, Guid> Safelists { get; }

        public BlipHostedKeyedCollection<SafelistEntry, Guid> SafelistEntries { get; }

        public BlipHostedKeyedCollection<Blocklist, Guid> Blocklists { get; }

        public BlipHostedKeyedCollection<BlocklistEntry, Guid> BlocklistEntries { get; }

        public BlipHostedKeyedCollection<GeoIPOverrideList, Guid> GeoIPOverrideLists { get; }

        public BlipHostedKeyedCollection<GeoIPOverrideListEntry, Guid> GeoIPOverrideListEntries { get; }

        /// <summary>
        /// A nullable bool, so this value can hold null as well as true or false; BlockingProvider
        /// and GlobalBlockListDays below are nullable in the same way.
        /// </summary>
        public BlipHostedValue<bool?> ResetOnSuccess { get; }

        /// <summary>
        /// This is the only keyed collection with a string key; every other one is keyed by Guid.
        /// </summary>
        public BlipHostedKeyedCollection<DetectorInfo, string> DetectorInfos { get; }

        public BlipHostedValue<MaxMindSettings> MaxMindSettings { get; }

        public BlipHostedValue<DetectorSettings> DetectorSettings { get; }

        public BlipHostedKeyedCollection<RuleInfo, Guid> Rules { get; }

        public BlipHostedKeyedCollection<RuleGroupInfo, Guid> RuleGroups { get; }

        public BlipHostedValue<string?> BlockingProvider { get; }

        public BlipHostedValue<long?> GlobalBlockListDays { get; }

        public BlipHostedValue<SMTPSettings> SMTPSettings { get; }

        public BlipHostedValue<ReportRecipients> ReportRecipient { get; }

        public BlipHostedValue<DistributedBlockSettings> DistributedBlocks { get; }

        public BlipHostedValue<SharedBlockSettings> SharedBlocks { get; }

        public BlipHostedValue<LocalNetwork> LocalNetwork { get; }

        public BlipHostedKeyedCollection<AccountIPList, Guid> AccountIPLists { get; }

        /// <summary>
        /// Yields names through nameof, so renaming a property renames its entry too. All twenty
        /// hosted members are listed, keyed collections and single values alike, in declaration
        /// order.
        /// </summary>
        IEnumerable<string> IBlipDataGroup.GetAllLinkTargets()
        {
            yield return nameof(this.Safelists);
            yield return nameof(this.SafelistEntries);
            yield return nameof(this.Blocklists);
            yield return nameof(this.BlocklistEntries);
            yield return nameof(this.GeoIPOverrideLists);
            yield return nameof(this.GeoIPOverrideListEntries);
            yield return nameof(this.ResetOnSuccess);
            yield return nameof(this.DetectorInfos);
            yield return nameof(this.MaxMindSettings);
            yield return nameof(this.DetectorSettings);
            yield return nameof(this.Rules);
            yield return nameof(this.RuleGroups);
            yield return nameof(this.BlockingProvider);
            yield return nameof(this.GlobalBlockListDays);
            yield return nameof(this.SMTPSettings);
            yield return nameof(this.ReportRecipient);
            yield return nameof(this.DistributedBlocks);
            yield return nameof(this.SharedBlocks);
            yield return nameof(this.LocalNetwork);
            yield return nameof(this.AccountIPLists);
        }

        /// <summary>
        /// Yields the same twenty names in the same order as GetAllLinkTargets, so each key equals
        /// its target at the same position. Adding a member means extending both lists.
        /// </summary>
        IEnumerable<string> IBlipDataGroup.GetAllLinkKeys()
        {
            yield return nameof(this.Safelists);
            yield return nameof(this.SafelistEntries);
            yield return nameof(this.Blocklists);
            yield return nameof(this.BlocklistEntries);
            yield return nameof(this.GeoIPOverrideLists);
            yield return nameof(this.GeoIPOverrideListEntries);
            yield return nameof(this.ResetOnSuccess);
            yield return nameof(this.DetectorInfos);
            yield return nameof(this.MaxMindSettings);
            yield return nameof(this.DetectorSettings);
            yield return nameof(this.Rules);
            yield return nameof(this.RuleGroups);
            yield return nameof(this.BlockingProvider);
            yield return nameof(this.GlobalBlockListDays);
            yield return nameof(this.SMTPSettings);
            yield return nameof(this.ReportRecipient);
            yield return nameof(this.DistributedBlocks);
            yield return nameof(this.SharedBlocks);
            yield return nameof(this.LocalNetwork);
            yield return nameof(this.AccountIPLists);
        }

        /// <summary>
        /// The root has no nested groups, so this returns an empty array rather than null.
        /// </summary>
        IEnumerable<IBlipDataGroup> IBlipDataGroup.GetAllLinkedChildren() => Array.Empty<IBlipDataGroup>();

        /// <summary>
        /// Reports only the element types of the ten keyed collections, in declaration order. The
        /// types behind single hosted values, such as SMTPSettings or LocalNetwork, are not listed
        /// here.
        /// </summary>
        IEnumerable<Type> IBlipDataGroup.GetInvolvedDataTypes()
        {
            yield return typeof(Safelist);
            yield return typeof(SafelistEntry);
            yield return typeof(Blocklist);
            yield return typeof(BlocklistEntry);
            yield return typeof(GeoIPOverrideList);
            yield return typeof(GeoIPOverrideListEntry);
            yield return typeof(DetectorInfo);
            yield return typeof(RuleInfo);
            yield return typeof(RuleGroupInfo);
            yield return typeof(AccountIPList);
        }

        /// <summary>
        /// Builds a new root through the parameterless constructor. Nothing from this instance is
        /// carried over to it.
        /// </summary>
        IBlipDataGroup IBlipDataGroup.CreateInstance() => new SettingsConfigurationRoot();
        bool IBlipDataGroup.IsHostedManager => false;

        /// <summary>
        /// Returns the dispatcher exposed by SettingsConfigurationRootVisitorDispatcher instead of
        /// creating one in this class.
        /// </summary>
        public IBlipDataGroupVisitorDispatcher VisitorDispatcher => SettingsConfigurationRootVisitorDispatcher.VisitorDispatcher;
    }
}
