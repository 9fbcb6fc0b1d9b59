/*
 * Describes a status group that holds two keyed collections: continuous blocks keyed by string and
 * context observations keyed by long. Through IHasGroupPath it reports its member names, its
 * element types and its lack of nested groups. It can also hand back a fresh instance and the
 * dispatcher that visitors go through.
 */
#nullable enable
using Obvilin.Service.Shared;
using Obvilin.Service.Shared.BlipData;
using Obvilin.BlipData.Common;
using System;
using System.Collections.Generic;
namespace Obvilin.BlipData.ObvilinService.Hoster
{
    public class ContinuousBlocksStatusRoot: IHasGroupPath
    {
        //This file was automatically generated. Please do not modify.
        public BlipHostedKeyedCollection<ContinuousBlockInfo,string> ContinuousBlocks
        {
            get;
        }
        public BlipHostedKeyedCollection<ContextObservationInfo,long> ContextObservationInfo
        {
            get;
        }
        GroupPath IHasGroupPath.GroupPath { get; }
        /// <summary>
        /// These names match the properties above, in the same order, and EnumerateProperties
        /// repeats the list, so a new member has to be added to both.
        /// </summary>
        IEnumerable<string> IHasGroupPath.EnumerateSubItems()
        {
            yield return "ContinuousBlocks";
            yield return "ContextObservationInfo";
        }
        IEnumerable<string> IHasGroupPath.EnumerateProperties()
        {
            yield return "ContinuousBlocks";
            yield return "ContextObservationInfo";
        }
        IEnumerable<IHasGroupPath> IHasGroupPath.EnumerateSubGroups()
        {
            return System.Array.Empty<IHasGroupPath>();
        }
        /// <summary>
        /// Lists the element types of the two collections, one for each keyed collection.
        /// </summary>
        IEnumerable<Type> IHasGroupPath.EnumerateRelatedShapes()
        {
            yield return typeof(ContinuousBlockInfo);
            yield return typeof(Obvilin.BlipData.Common.ContextObservationInfo);
        }
        IHasGroupPath IHasGroupPath.CreateClean()
        {
            return new ContinuousBlocksStatusRoot();
        }
        bool IHasGroupPath.AllowedDuringSetup { get { return false; } }
        public IBlipDataGroupVisitorDispatcher VisitorDispatcher => ContinuousBlocksStatusRootVisitorDispatcher.VisitorDispatcher;
    }
}
