/*
 * Declares the root group of a client-side settings tree: keyed collections of safelist,
 * blocklist, GeoIP override, detector, rule and account IP records, plus single observable values
 * such as the blocking provider and SMTP settings. Through IBlipDataGroup it reports the names of
 * its twenty settings and the ten record types kept in keyed collections. It also reports that it
 * has no sub-groups, so a walk over the tree ends at this group. CreateGroup gives a fresh
 * instance, and VisitorDispatcher hands out one shared dispatcher for visiting it.
 */
using System;
using System.Collections.Generic;
using Obvilin.Service.Shared.BlipData;
using Obvilin.BlipData.Common;

namespace Obvilin.BlipData.ObvilinService.Client
{
    public class SettingsConfigurationRoot : IBlipDataGroup, IBlipDataRoot
	{
        public BlipClientKeyedCollection<Safelist, Guid> Safelists { get; }

		
        public BlipClientKeyedCollection<SafelistEntry, Guid> SafelistEntries { get; }

		
        public BlipClientKeyedCollection<Blocklist, Guid> Blocklists { get; }

		
        public BlipClientKeyedCollection<BlocklistEntry, Guid> BlocklistEntries { get; }

		
        public BlipClientKeyedCollection<GeoIPOverrideList, Guid> GeoIPOverrideLists { get; }

		
        public BlipClientKeyedCollection<GeoIPOverrideListEntry, Guid> GeoIPOverrideListEntries { get; }

		
        public StateObservable<Boolean?> ResetOnSuccess { get; }

		
        /// <summary>
        /// Unlike the other keyed collections, detector infos are keyed by a string rather than a
        /// Guid.
        /// </summary>
        public BlipClientKeyedCollection<DetectorInfo, string> DetectorInfos { get; }

		
        public StateObservable<MaxMindSettings> MaxMindSettings { get; }

		
        public StateObservable<DetectorSettings> DetectorSettings { get; }

		
        public BlipClientKeyedCollection<RuleInfo, Guid> Rules { get; }

		
        public BlipClientKeyedCollection<RuleGroupInfo, Guid> RuleGroups { get; }

		
        ///<summary>
        ///Gibt an, welcher Provider für die Blockaden verwendet werden soll. 
        /// </summary>
        public StateObservable<string> BlockingProvider { get;  }

		
        public StateObservable<Int64?> GlobalBlockListDays { get; }

		
        public StateObservable<SMTPSettings> SMTPSettings { get; }

		
        public StateObservable<ReportRecipients> ReportRecipient { get; }

		
        public StateObservable<DistributedBlockSettings> DistributedBlocks { get; }

		
        public StateObservable<SharedBlockSettings> SharedBlocks { get; }

		
        public StateObservable<LocalNetwork> LocalNetwork { get; }

		
        public BlipClientKeyedCollection<AccountIPList, Guid> AccountIPLists { get; }

		

        /// <summary>
        /// Each name is spelled exactly like a property. The ten keyed collections come first, in
        /// the same order as GetKeyedChildTypes, and the ten observable values follow. So
        /// ResetOnSuccess is listed after AccountIPLists here even though it is declared earlier.
        /// </summary>
        IEnumerable<string> IBlipDataGroup.GetSettingNames() { yield return "Safelists"; yield return "SafelistEntries"; yield return "Blocklists"; yield return "BlocklistEntries"; yield return "GeoIPOverrideLists"; yield return "GeoIPOverrideListEntries"; yield return "DetectorInfos"; yield return "Rules"; yield return "RuleGroups"; yield return "AccountIPLists"; yield return "ResetOnSuccess"; yield return "MaxMindSettings"; yield return "DetectorSettings"; yield return "BlockingProvider"; yield return "GlobalBlockListDays"; yield return "SMTPSettings"; yield return "ReportRecipient"; yield return "DistributedBlocks"; yield return "SharedBlocks"; yield return "LocalNetwork";  }

		
        /// <summary>
        /// Yields the same twenty names in the same order as GetSettingNames, so both name lists
        /// give the same result for this group.
        /// </summary>
        IEnumerable<string> IBlipDataGroup.GetSettingNamesAlt() { yield return "Safelists"; yield return "SafelistEntries"; yield return "Blocklists"; yield return "BlocklistEntries"; yield return "GeoIPOverrideLists"; yield return "GeoIPOverrideListEntries"; yield return "DetectorInfos"; yield return "Rules"; yield return "RuleGroups"; yield return "AccountIPLists"; yield return "ResetOnSuccess"; yield return "MaxMindSettings"; yield return "DetectorSettings"; yield return "BlockingProvider"; yield return "GlobalBlockListDays"; yield return "SMTPSettings"; yield return "ReportRecipient"; yield return "DistributedBlocks"; yield return "SharedBlocks"; yield return "LocalNetwork";  }

		
		/// <summary>
		/// This group has no nested groups. That matches the dispatcher, whose FindSubGroup returns
		/// null and whose EnumerateSubGroups yields nothing.
		/// </summary>
		IEnumerable<IBlipDataGroup> IBlipDataGroup.GetSubGroups() { return new IBlipDataGroup[]{};  }

		
        /// <summary>
        /// Returns a new instance rather than this one, so every call gives a separate group
        /// object.
        /// </summary>
        IBlipDataGroup IBlipDataGroup.CreateGroup() { return new SettingsConfigurationRoot(); }

        /// <summary>
        /// False because this group is the root; it also implements IBlipDataRoot.
        /// </summary>
        bool IBlipDataGroup.IsSubGroup { get { return false; } }

		
        /// <summary>
        /// Every instance returns the same static dispatcher, which is given the group as an
        /// argument and keeps no per-group state.
        /// </summary>
        public IBlipDataGroupVisitorDispatcher VisitorDispatcher { get { return SettingsConfigurationRootVisitorDispatcher.VisitorDispatcher; } }

		
        /// <summary>
        /// The types line up by position with the first ten names of GetSettingNames. For example,
        /// index 6 is DetectorInfo and "DetectorInfos". Value settings such as SMTPSettings have no
        /// entry here.
        /// </summary>
        IEnumerable<Type> IBlipDataGroup.GetKeyedChildTypes() { return new Type[] {typeof(Safelist), typeof(SafelistEntry), typeof(Blocklist), typeof(BlocklistEntry), typeof(GeoIPOverrideList), typeof(GeoIPOverrideListEntry), typeof(DetectorInfo), typeof(RuleInfo), typeof(RuleGroupInfo), typeof(AccountIPList)}; }

		
    }
}
