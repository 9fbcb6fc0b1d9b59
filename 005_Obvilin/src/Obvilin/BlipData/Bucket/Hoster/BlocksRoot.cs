using System;
using System.Collections.Generic;
using Obvilin.BlipData.Common;
using Obvilin.Service.Shared.BlipData;

namespace Obvilin.BlipData.Bucket.Hoster
{
    ///<summary>Node for all blocks currently available</summary>
    public class BlocksRoot : IBlipDataGroup
    {
        ///<summary>Key-value store where key is each block id and value is the DistributedBlockInfo that describes it</summary>
        public BlipHostedKeyedCollection<DistributedBlockInfo, Guid> DistributedBlockInfos { get; }
        IEnumerable<string> IBlipDataGroup.__n1dc3efbfa278faa09a73df68()
        {
            // Both name lists hold just the one property; keep them in step with
            // nameof(BlocksRoot.DistributedBlockInfos) in the dispatcher, since a renamed property
            // would stop matching.
            yield return ("DistributedBlockInfos");
        }
        IEnumerable<string> IBlipDataGroup.__n6147b746d11eb4b2c5105366()
        {
            yield return ("DistributedBlockInfos");
        }
        IEnumerable<IBlipDataGroup> IBlipDataGroup.__ne9715498a7b4160fc634457c()
        {
            // No child groups; this must agree with the dispatcher's empty EnumerateSubGroups and
            // null FindSubGroup.
            return System.Array.Empty<IBlipDataGroup>();
        }
        IEnumerable<Type> IBlipDataGroup.__ncabbbc41b8cc056239026c1d()
        {
            // The only type listed is the keyed collection's element type; this and the two name
            // lists above must change together with the properties.
            yield return typeof(DistributedBlockInfo);
        }
        IBlipDataGroup IBlipDataGroup.__n05d4a86eda600564a100ec52()
        {
            // Returns a new empty node rather than a copy; the property has only a getter, so its
            // content is not carried over.
            return new BlocksRoot();
        }
        bool IBlipDataGroup.__n6b7886a3dc098abe103c1de2()
        {
            return false;
        }
        ///<summary>Provides dispatching methods for the visitor pattern</summary>
        public IBlipDataGroupVisitorDispatcher VisitorDispatcher => BlocksRootVisitorDispatcher.VisitorDispatcher;
    }
}
