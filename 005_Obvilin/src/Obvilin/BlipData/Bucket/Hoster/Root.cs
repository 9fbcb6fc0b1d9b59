/*
 * Models a data group with no properties of its own and two named child groups, Meta and Blocks,
 * reached only through the explicit IHasGroupPath members. The child names, the child groups and
 * RootVisitorDispatcher's lookups all use the same two names in the same order.
 */
using System;
using System.Collections.Generic;
using Obvilin.Service.Shared;
using Obvilin.Service.Shared.BlipData;
using IBlipDataGroup = Obvilin.Service.Shared.IHasGroupPath;

namespace Obvilin.BlipData.Bucket.Hoster
{
    public class Root : IBlipDataGroup
    {
        GroupPath IBlipDataGroup.GroupPath { get; }
        public MetaRoot Meta { get; }

        public BlocksRoot Blocks { get; }

        IEnumerable<string> IBlipDataGroup.EnumerateSubItems()
        {
            { yield return @"Meta"; }
            { yield return @"Blocks"; }
        }

        IEnumerable<string> IBlipDataGroup.EnumerateProperties()
        {
            return Array.Empty<string>();
        }

        /// <summary>
        /// Skips a child that is null, so this yields zero, one or two groups.
        /// </summary>
        IEnumerable<IBlipDataGroup> IBlipDataGroup.EnumerateSubGroups()
        {
            {
                var value = this.Meta;
                if(value != null)
                    yield return value;
            }
            {
                var value = this.Blocks;
                if(value != null)
                    yield return value;
            }
        }

        IEnumerable<Type> IBlipDataGroup.EnumerateRelatedShapes()
        {
            return Array.Empty<Type>();
        }

        /// <summary>
        /// Nothing in the class assigns Meta, Blocks or GroupPath, so all three are null in the new
        /// instance.
        /// </summary>
        IBlipDataGroup IBlipDataGroup.CreateClean()
        {
            return new Root();
        }

        bool IBlipDataGroup.AllowedDuringSetup
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Static metadata for this BLiP Data Group.
        /// </summary>
        public IBlipDataGroupVisitorDispatcher VisitorDispatcher => RootVisitorDispatcher.VisitorDispatcher;
    }
}
