/*
 * Describes a group holding one nullable Guid value, AccountID, with no child groups and no
 * related shapes. Visiting goes through the shared MetaRootVisitorDispatcher, which exposes
 * AccountID as a Guid property through a lens. CreateClean returns a new MetaRoot.
 */
using System;
using System.Collections.Generic;
using Obvilin.Service.Shared;
using Obvilin.Service.Shared.BlipData;
using IBlipDataGroup = Obvilin.Service.Shared.IHasGroupPath;

namespace Obvilin.BlipData.Bucket.Hoster
{
    ///<summary>Node holding meta data for higher level objects</summary>
    public class MetaRoot : IBlipDataGroup
    {
        GroupPath IBlipDataGroup.GroupPath { get; }
        ///<summary>Account id this bucket belongs to, null if datashard</summary>
        public BlipHostedValue<Guid?> AccountID { get; }
        /// <summary>
        /// The yielded name must equal nameof(MetaRoot.AccountID), which the dispatcher compares
        /// against when visiting a specific property.
        /// </summary>
        IEnumerable<string> IBlipDataGroup.EnumerateSubItems()
        {
            yield return ("AccountID");
        }
        IEnumerable<string> IBlipDataGroup.EnumerateProperties()
        {
            yield return ("AccountID");
        }
        IEnumerable<IBlipDataGroup> IBlipDataGroup.EnumerateSubGroups()
        {
            return System.Array.Empty<IBlipDataGroup>();
        }
        /// <summary>
        /// Empty, unlike BlocksRoot, because AccountID is a plain value rather than a collection of
        /// shapes.
        /// </summary>
        IEnumerable<Type> IBlipDataGroup.EnumerateRelatedShapes()
        {
            return System.Array.Empty<Type>();
        }
        IBlipDataGroup IBlipDataGroup.CreateClean()
        {
            return new MetaRoot();
        }
        /// <summary>
        /// Reports false, so this group is marked as not allowed during setup.
        /// </summary>
        bool IBlipDataGroup.AllowedDuringSetup
        {
            get { return false; }
        }
        ///<summary>Provides dispatching methods for the visitor pattern</summary>
        public IBlipDataGroupVisitorDispatcher VisitorDispatcher => MetaRootVisitorDispatcher.VisitorDispatcher;
    }
}
