using System.Collections.Generic;
using Obvilin.Service.Shared.BlipData;
using IBlipDataGroup = Obvilin.Service.Shared.IHasGroupPath;

namespace Obvilin.BlipData.Bucket.Hoster
{
    /// <summary>Provides dispatching methods for the visitor pattern.</summary>
    internal class MetaRootVisitorDispatcher : IBlipDataGroupVisitorDispatcher
    {
        /// <summary>
        /// One shared stateless instance serves every MetaRoot.
        /// </summary>
        public static MetaRootVisitorDispatcher VisitorDispatcher { get; } = new MetaRootVisitorDispatcher();

        /// <summary>Finds any immediate sub group with groupName underneath currentGroup,
        /// where groupName can be a sub branch separated by periods, eg: a.b.c.</summary>    
        public (IBlipDataGroup, IBlipDataGroupVisitorDispatcher)? FindSubGroup(IBlipDataGroup currentGroup, string group)
        {
            // MetaRoot has no sub groups, so every lookup returns null.
            return null;
        }

        /// <summary>Enumerates through each immediate sub group underneath currentGroup</summary>
        public IEnumerable<(IBlipDataGroup, IBlipDataGroupVisitorDispatcher)> EnumerateSubGroups(IBlipDataGroup currentGroup)
        {
            yield break;
        }

        /// <summary>Visits each property on currentGroup</summary>
        public void VisitProperties(IBlipDataGroup currentGroup, IBlipDataGroupPropertyVisitorDispatcher propertyVisitor, IBlipDataGroupPropertyVisitorDispatcherModelValues? values)
        {
            // Groups of any other type are skipped silently.
            if (currentGroup is MetaRoot group_MetaRoot)
            {
                // AccountID is visited as a Guid property even though it is stored as Guid?, so a
                // data shard's null value passes through the Guid lens.
                propertyVisitor.VisitGuidProperty<MetaRoot>(currentGroup, group_MetaRoot, LensPropGuid<MetaRoot>.Create(group_MetaRoot, nameof(MetaRoot.AccountID), () => group_MetaRoot.AccountID.Value, v => group_MetaRoot.AccountID.Update(v)), values);
            }
        }

        /// <summary>Visits just one specific property propertyName on currentGroup</summary>
        public void VisitSpecificProperty(IBlipDataGroup currentGroup, string propertyName, IBlipDataGroupPropertyVisitorDispatcher propertyVisitor, IBlipDataGroupPropertyVisitorDispatcherModelValues? values)
        {
            // The exact name "AccountID" is required; any other name or group type returns without
            // visiting.
            if (currentGroup is MetaRoot group_MetaRoot && propertyName == nameof(MetaRoot.AccountID))
                propertyVisitor.VisitGuidProperty<MetaRoot>(currentGroup, group_MetaRoot, LensPropGuid<MetaRoot>.Create(group_MetaRoot, nameof(MetaRoot.AccountID), () => group_MetaRoot.AccountID.Value, v => group_MetaRoot.AccountID.Update(v)), values);
            else
                return;
        }
    }
}
