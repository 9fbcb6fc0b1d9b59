/*
 * Describes a data group with two hosted properties: a keyed collection of RulesReloadInfo items
 * keyed by Guid, and a nullable bool value. It has no nested subgroups and cannot branch, and
 * visitors reach it through the shared ReloadInfoStatusRootVisitorDispatcher instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Immutable;
using Obvilin.BlipData.Common;
namespace Obvilin.BlipData.ObvilinService.Hoster
{
    /// <summary>
    /// A attribute shape class for ReloadInfoStatusRoot
    /// </summary>
    public class ReloadInfoStatusRoot : IBlipDataGroup
    {
        public Obvilin.Service.Shared.BlipData.BlipHostedKeyedCollection<RulesReloadInfo, Guid> RulesReloadInfos { get; } = null!;
        /// <summary>
        /// Being nullable, the value has a third state, null, besides true and false.
        /// </summary>
        public Obvilin.Service.Shared.BlipData.BlipHostedValue<System.Nullable<bool>> IsRuleMatchingOrIPActorBusy { get; } = null!;
        IEnumerable<string> IBlipDataGroup.GetPropertyNames()
        {
            yield return "RulesReloadInfos";
            yield return "IsRuleMatchingOrIPActorBusy";
        }
        /// <summary>
        /// Lists the same two names, in the same order, as GetPropertyNames.
        /// </summary>
        IEnumerable<string> IBlipDataGroup.GetGroupNames()
        {
            yield return "RulesReloadInfos";
            yield return "IsRuleMatchingOrIPActorBusy";
        }
        IEnumerable<IBlipDataGroup> IBlipDataGroup.GetSubGroups()
        {
            return Array.Empty<IBlipDataGroup>();
        }
        IEnumerable<Type> IBlipDataGroup.GetKeyedCollectionItemTypes()
        {
            // Only the collection's item type is listed, because the bool value is not a keyed
            // collection.
            yield return typeof(RulesReloadInfo);
        }
        IBlipDataGroup IBlipDataGroup.CreateNewGroup()
        {
            return new ReloadInfoStatusRoot();
        }
        bool IBlipDataGroup.CanBranch => false;
        /// <summary>
        /// The visitor dispatcher of this model class
        /// </summary>
        public Obvilin.Service.Shared.BlipData.IBlipDataGroupVisitorDispatcher VisitorDispatcher => ReloadInfoStatusRootVisitorDispatcher.VisitorDispatcher;
    }

}
