/*
 * Exposes the properties of a DistributedBlocksInfoStatusRoot group to a property visitor and
 * reports that the group has no subgroups. BucketID is passed as a long and LicenseGroupIDScope as
 * a Guid, each wrapped in a lens that reads the current value and writes updates back.
 * VisitProperties passes both lenses in a fixed order, while VisitSpecificProperty passes only the
 * one whose name matches. A group of any other type is ignored without error.
 */
#pragma warning disable CS1591
using IBlipDataGroup = Obvilin.Service.Shared.IHasGroupPath;
namespace Obvilin.BlipData.ObvilinService.Hoster
{
    /// <inheritdoc />
    internal class DistributedBlocksInfoStatusRootVisitorDispatcher : global::Obvilin.Service.Shared.BlipData.IBlipDataGroupVisitorDispatcher
    {
        /// <summary>
        /// The class holds no state, so a new instance behaves the same as the shared static one.
        /// </summary>
        public DistributedBlocksInfoStatusRootVisitorDispatcher() { }
        /// <inheritdoc />
        public static DistributedBlocksInfoStatusRootVisitorDispatcher VisitorDispatcher { get; } = new DistributedBlocksInfoStatusRootVisitorDispatcher();
        /// <inheritdoc />
        public (IBlipDataGroup, global::Obvilin.Service.Shared.BlipData.IBlipDataGroupVisitorDispatcher)? FindSubGroup(IBlipDataGroup currentGroup, string group)
        {
            // Returns null for every name, because this group has no subgroups to search.
            return default;
        }
        /// <inheritdoc />
        public global::System.Collections.Generic.IEnumerable<(IBlipDataGroup, global::Obvilin.Service.Shared.BlipData.IBlipDataGroupVisitorDispatcher)> EnumerateSubGroups(IBlipDataGroup currentGroup)
        {
            if(currentGroup is DistributedBlocksInfoStatusRoot group)
            {
                // The enumeration is empty whether or not the group type matches.
                yield break;
            }
        }
        /// <inheritdoc />
        public void VisitProperties(IBlipDataGroup currentGroup, global::Obvilin.Service.Shared.BlipData.IBlipDataGroupPropertyVisitorDispatcher propertyVisitor, global::Obvilin.Service.Shared.BlipData.IBlipDataGroupPropertyVisitorDispatcherModelValues? values)
        {
            if(currentGroup is DistributedBlocksInfoStatusRoot group)
            {
                // The lambdas capture group, so a visitor's reads and writes go straight to the
                // group's live BucketID value.
                propertyVisitor.VisitLongProperty(currentGroup, group, global::Obvilin.Service.Shared.BlipData.LensPropLong<DistributedBlocksInfoStatusRoot>.Create(group, StringTable.GetPropertyName(-1584583482), () => group.BucketID.Value, v => group.BucketID.Update(v)), values);
                propertyVisitor.VisitGuidProperty(currentGroup, group, global::Obvilin.Service.Shared.BlipData.LensPropGuid<DistributedBlocksInfoStatusRoot>.Create(group, StringTable.GetPropertyName(-1584586244), () => group.LicenseGroupIDScope.Value, v => group.LicenseGroupIDScope.Update(v)), values);
            }
        }
        /// <inheritdoc />
        public void VisitSpecificProperty(IBlipDataGroup currentGroup, string propertyName, global::Obvilin.Service.Shared.BlipData.IBlipDataGroupPropertyVisitorDispatcher propertyVisitor, global::Obvilin.Service.Shared.BlipData.IBlipDataGroupPropertyVisitorDispatcherModelValues? values)
        {
            if(currentGroup is DistributedBlocksInfoStatusRoot group)
            {
                // Names come from the same table entries used in VisitProperties, so matching is
                // exact; an unknown name visits nothing.
                if(propertyName == StringTable.GetPropertyName(-1584583482))
                {
                    propertyVisitor.VisitLongProperty(currentGroup, group, global::Obvilin.Service.Shared.BlipData.LensPropLong<DistributedBlocksInfoStatusRoot>.Create(group, StringTable.GetPropertyName(-1584583482), () => group.BucketID.Value, v => group.BucketID.Update(v)), values);
                }
                else if(propertyName == StringTable.GetPropertyName(-1584586244))
                {
                    propertyVisitor.VisitGuidProperty(currentGroup, group, global::Obvilin.Service.Shared.BlipData.LensPropGuid<DistributedBlocksInfoStatusRoot>.Create(group, StringTable.GetPropertyName(-1584586244), () => group.LicenseGroupIDScope.Value, v => group.LicenseGroupIDScope.Update(v)), values);
                }
            }
        }
    }
}
#pragma warning restore CS1591
