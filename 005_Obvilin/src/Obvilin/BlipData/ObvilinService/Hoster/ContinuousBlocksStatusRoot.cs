/*
 * Describes a data group that holds two keyed collections: ContinuousBlockInfo items keyed by
 * string and ContextObservationInfo items keyed by long. It exposes its shape through
 * IBlipDataGroup so that generic code can walk it. The binding names, the supported types and the
 * shared visitor dispatcher all list the same two properties in the same order. Adding or renaming
 * a property means updating every one of these places and the dispatcher together.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using Obvilin.BlipData.Common;
using Obvilin.Service.Shared.BlipData;

namespace Obvilin.BlipData.ObvilinService.Hoster
{
    public class ContinuousBlocksStatusRoot : IBlipDataGroup
    {
        public IBlipDataGroupVisitorDispatcher VisitorDispatcher
        {
            get { return ContinuousBlocksStatusRootVisitorDispatcher.VisitorDispatcher; }
        }
        public BlipHostedKeyedCollection<ContinuousBlockInfo, string> ContinuousBlocks { get; }
        public BlipHostedKeyedCollection<ContextObservationInfo, long> ContextObservationInfo { get; }
        /// <summary>
        /// Each name is looked up from StringTable by a fixed key. The dispatcher matches property
        /// names using the same two keys, so both files must keep the keys in step.
        /// </summary>
        IEnumerable<string> IBlipDataGroup.BindingNames
        {
            get
            {
                yield return StringTable.GetPropertyName(-1584583145);
                yield return StringTable.GetPropertyName(-1584582095);
            }
        }
        IEnumerable<string> IBlipDataGroup.ModelBindingNames
        {
            get
            {
                yield return StringTable.GetPropertyName(-1584583145);
                yield return StringTable.GetPropertyName(-1584582095);
            }
        }
        /// <summary>
        /// The group has no nested groups, so anything that walks subgroups stops here.
        /// </summary>
        IEnumerable<IBlipDataGroup> IBlipDataGroup.SubGroups => Array.Empty<IBlipDataGroup>();
        IEnumerable<Type> IBlipDataGroup.EnumerateSupportedPropertyTypes()
        {
            yield return typeof(ContinuousBlockInfo);
            yield return typeof(ContextObservationInfo);
        }
        /// <summary>
        /// Returns a new, separate instance rather than sharing this one.
        /// </summary>
        IBlipDataGroup IBlipDataGroup.CreateInstanceOf() => new ContinuousBlocksStatusRoot();
        bool IBlipDataGroup.SupportsSingleInstance => false;
    }
}
