/*
 * Describes a status group with one keyed collection of relay-connected servers, each keyed by a
 * Guid. Through IHasGroupPath it reports that single member, its element type and a fresh
 * instance.
 */
#nullable enable
using Obvilin.Service.Shared;
using Obvilin.Service.Shared.BlipData;
using Obvilin.BlipData.Common;
using System;
using System.Collections.Generic;
namespace Obvilin.BlipData.ObvilinService.Hoster
{
    public class RelayLinkStatusRoot: IHasGroupPath
    {
        //This file was automatically generated. Please do not modify.
        public BlipHostedKeyedCollection<RelayConnectedServer,System.Guid> RelayConnectedServers
        {
            get;
        }
        GroupPath IHasGroupPath.GroupPath { get; }
        /// <summary>
        /// Sub-items and properties both list only RelayConnectedServers, so another member has to
        /// be added to each list. If it is a collection, its type also goes in the related shapes.
        /// </summary>
        IEnumerable<string> IHasGroupPath.EnumerateSubItems()
        {
            yield return "RelayConnectedServers";
        }
        IEnumerable<string> IHasGroupPath.EnumerateProperties()
        {
            yield return "RelayConnectedServers";
        }
        IEnumerable<IHasGroupPath> IHasGroupPath.EnumerateSubGroups()
        {
            return System.Array.Empty<IHasGroupPath>();
        }
        IEnumerable<Type> IHasGroupPath.EnumerateRelatedShapes()
        {
            yield return typeof(RelayConnectedServer);
        }
        IHasGroupPath IHasGroupPath.CreateClean()
        {
            return new RelayLinkStatusRoot();
        }
        bool IHasGroupPath.AllowedDuringSetup { get { return false; } }
        /// <summary>
        /// Reads the dispatcher from a static member of a separate class instead of keeping one per
        /// instance.
        /// </summary>
        public IBlipDataGroupVisitorDispatcher VisitorDispatcher => RelayLinkStatusRootVisitorDispatcher.VisitorDispatcher;
    }
}
