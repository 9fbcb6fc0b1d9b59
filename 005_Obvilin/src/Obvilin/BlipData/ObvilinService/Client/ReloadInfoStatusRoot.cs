/*
 * Holds the client-side reload state for rule reloads: a keyed collection of RulesReloadInfo
 * entries indexed by Guid, and a nullable-bool state observable. The IBlipDataGroup members are
 * implemented explicitly. They report two reload names and labels from StringTable, one sub-group
 * key type and no sub-groups, and they create fresh empty instances on request. Traversal goes
 * through a shared dispatcher that reports no nested groups.
 */
using Obvilin.BlipData.Common;
using Obvilin.Service.Shared.BlipData;
using System;
using System.Collections.Generic;
using Obvilin.BlipData.UserSessionState;
using Obvilin.Service.Shared.Extensions;
using Obvilin.BlipData.IPCDuplex;
using Obvilin.Service.Shared.BlipData.ExtensionServices;
using Obvilin.Service.Shared.BlipData.ExtensionServices.ClientHost;
using Obvilin.Service.Shared.Windows;
using Obvilin.BlipData.Descriptors;
using Obvilin.BlipData.Common.CorporateEnvironment;
using Obvilin.BlipData.Common.CorporateEnvironment.Messages;
using Obvilin.BlipData.Common.Cloud.Syncable;
using System.Collections.Immutable;
using System.Reactive.Subjects;
using Obvilin.BlipData.Common.Cloud;
using System.Runtime.InteropServices;
using Obvilin.BlipData.Common.Metrics;
using System.Reactive.Linq;
using Obvilin.BlipData.Messages;
using Obvilin.Service.Shared.BlipData.ExtensionServices.ManualCloudLogin;
using Obvilin.Service.Shared.DirectoryWatching;
using Obvilin.BlipData.Common.TwinDiscovery;
using System.Runtime.CompilerServices;
using Obvilin.BlipData.Common.Cloud.Backoffice;
using Obvilin.BlipData.Descriptors.Sender;
using Newtonsoft.Json;
using Obvilin.Agent.Monitoring;
using Obvilin.Service.Shared.Helpers;
using Obvilin.BlipData.Package;

#nullable enable

namespace Obvilin.BlipData.ObvilinService.Client
{
    public class ReloadInfoStatusRoot : IBlipDataGroup, IBlipDataRoot
    {
        /// <summary>
        /// The owner and property strings come from nameof, so renaming the class or this property
        /// changes the identifiers passed to the collection.
        /// </summary>
        public BlipClientKeyedCollection<RulesReloadInfo, Guid> RulesReloadInfos
        {
            get;
        } = new BlipClientKeyedCollection<RulesReloadInfo, Guid>(nameof(ReloadInfoStatusRoot), nameof(RulesReloadInfos));

        /// <summary>
        /// The initial value passed is default, which for bool? is null and so is a third state,
        /// distinct from false.
        /// </summary>
        public StateObservable<bool?> IsRuleMatchingOrIPActorBusy
        {
            get;
        } = new StateObservable<bool?>(nameof(ReloadInfoStatusRoot), nameof(IsRuleMatchingOrIPActorBusy), default);



        /// <summary>
        /// Names and labels yield the identical two StringTable entries in the same order, so a
        /// name and its label share a position. Keep both methods in step when adding entries.
        /// </summary>
        IEnumerable<String> IBlipDataGroup.GetReloadNames()
        {
            yield return StringTable.GetPropertyName(-1584586218);
            yield return StringTable.GetPropertyName(-1584585217);
        }

        IEnumerable<String> IBlipDataGroup.GetReloadLabels()
        {
            yield return StringTable.GetPropertyName(-1584586218);
            yield return StringTable.GetPropertyName(-1584585217);
        }

        /// <summary>
        /// Array.Empty returns a shared empty array without allocating. Together with the
        /// dispatcher's empty enumeration, this makes the group a leaf.
        /// </summary>
        IEnumerable<IBlipDataGroup> IBlipDataGroup.GetReloadSubGroups()
        {
            return Array.Empty<IBlipDataGroup>();
        }

        /// <summary>
        /// Only the element type RulesReloadInfo is listed here; the Guid key type is not.
        /// </summary>
        IEnumerable<Type> IBlipDataGroup.GetSubGroupKeyTypes()
        {
            yield return typeof(RulesReloadInfo);
        }

        /// <summary>
        /// The property initializers run per instance, so the result gets its own empty collection
        /// and observable, and nothing is copied from this object.
        /// </summary>
        IBlipDataGroup IBlipDataGroup.CreateReloadGroup()
        {
            return new ReloadInfoStatusRoot();
        }

        bool IBlipDataGroup.IsReloadPlaceholder
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Every instance returns the same static dispatcher object.
        /// </summary>
        public IBlipDataGroupVisitorDispatcher VisitorDispatcher
        {
            get
            {
                return ReloadInfoStatusRootVisitorDispatcher.VisitorDispatcher;
            }
        }
    }
}
