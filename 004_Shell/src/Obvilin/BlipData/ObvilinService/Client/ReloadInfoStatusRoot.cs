/*
 * Describes a status group with two fields, a Guid-keyed collection of rules-reload entries and an
 * observable nullable flag, and ties the group to its dispatcher. Both field names are read from
 * StringTable by key and listed in the same order as group fields and as settings. The type list
 * holds only the collection's element type.
 */
using Obvilin.BlipData.Common;
using Obvilin.Service.Shared.BlipData;
using System;
using System.Collections.Generic;

#nullable enable

namespace Obvilin.BlipData.ObvilinService.Client
{
    public partial class ReloadInfoStatusRoot : BlipDataGroup, ICollectionProvider
    {
        public BlipClientKeyedCollection<RulesReloadInfo, Guid> RulesReloadInfos
        {
            get;
        }

        /// <summary>
        /// Nullable, so observers can see true, false or no value.
        /// </summary>
        public ObservableValue<Boolean?> IsRuleMatchingOrIPActorBusy
        {
            get;
        }

        IEnumerable<String> BlipDataGroup.GroupFieldPropertyNames()
        {
            yield return StringTable.Lookup(-274343076);
            yield return StringTable.Lookup(-274343051);
        }

        IEnumerable<String> BlipDataGroup.EnumerateSettingNames()
        {
            yield return StringTable.Lookup(-274343076);
            yield return StringTable.Lookup(-274343051);
        }

        IEnumerable<BlipDataGroup> BlipDataGroup.GetSubGroups()
        {
            return Array.Empty<BlipDataGroup>();
        }

        IEnumerable<Type> BlipDataGroup.IndexFieldDataTypes()
        {
            yield return typeof(RulesReloadInfo);
        }

        BlipDataGroup BlipDataGroup.CreateGroup()
        {
            return new ReloadInfoStatusRoot();
        }

        Boolean BlipDataGroup.IsDynamic => false;

        public IBlipDataGroupVisitorDispatcher VisitorDispatcher => ReloadInfoStatusRootVisitorDispatcher.VisitorDispatcher;
    }
}
