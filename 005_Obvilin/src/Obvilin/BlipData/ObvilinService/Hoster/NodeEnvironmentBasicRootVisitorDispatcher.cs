/*
 * Connects NodeEnvironmentBasicRoot groups to a property visitor. Each of the group's four
 * properties is wrapped in a lens that reads the hosted value and writes back through Update. The
 * group has no subgroups, so both subgroup lookups fall through to an empty result for any group
 * passed in. VisitProperties visits all four properties in a fixed order, while
 * VisitSpecificProperty visits only the one whose name matches. Groups of any other type produce
 * no visits.
 */
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Collections.Immutable;
using Obvilin.BlipData.Common;
using Obvilin.Service.Shared.BlipData;

namespace Obvilin.BlipData.ObvilinService.Hoster
{
    internal class NodeEnvironmentBasicRootVisitorDispatcher : IBlipDataGroupVisitorDispatcher
    {
        /// <summary>
        /// One shared instance serves every group, since the class keeps no per-group fields.
        /// </summary>
        public static NodeEnvironmentBasicRootVisitorDispatcher VisitorDispatcher { get; } = new NodeEnvironmentBasicRootVisitorDispatcher();

        /// <summary>
        /// No case handles a group type, so every lookup returns null rather than throwing.
        /// </summary>
        public (IBlipDataGroup, IBlipDataGroupVisitorDispatcher)? FindSubGroup (IBlipDataGroup currentGroup, string group)
        {
            switch (currentGroup)
            {
            default:
                return null;
            }
        }

        /// <summary>
        /// Yields nothing for any group, so callers always get an empty sequence of subgroups.
        /// </summary>
        public IEnumerable<(IBlipDataGroup, IBlipDataGroupVisitorDispatcher)> EnumerateSubGroups (IBlipDataGroup currentGroup)
        {
            switch (currentGroup)
            {
            default:
                yield break;
            }
        }

        /// <summary>
        /// The values argument may be null and is passed unchanged to each visitor call.
        /// </summary>
        public void VisitProperties (IBlipDataGroup currentGroup, IBlipDataGroupPropertyVisitorDispatcher propertyVisitor, IBlipDataGroupPropertyVisitorDispatcherModelValues? values)
        {
            switch (currentGroup)
            {
            // Only this type matches; any other group type skips the switch and nothing is
            // visited.
            case NodeEnvironmentBasicRoot group:
                // The getter reads ConnectedTags.Value each time it is called, and the setter
                // routes writes through Update. The visitor therefore sees and changes the group's
                // current value rather than a snapshot, with items keyed by Guid.
                propertyVisitor.VisitShapeKeyedCollectionProperty<NodeEnvironmentBasicRoot, ConnectedTag, Guid>(currentGroup, group, LensPropShapeKeyedCollection<NodeEnvironmentBasicRoot, ConnectedTag, Guid>.Create(group, @"ConnectedTags", () => group.ConnectedTags.Value, v => group.ConnectedTags.Update(v)), values);
                propertyVisitor.VisitGuidProperty<NodeEnvironmentBasicRoot>(currentGroup, group, LensPropGuid<NodeEnvironmentBasicRoot>.Create(group, @"LicenseGroupID", () => group.LicenseGroupID.Value, v => group.LicenseGroupID.Update(v)), values);
                propertyVisitor.VisitStringProperty<NodeEnvironmentBasicRoot>(currentGroup, group, LensPropString<NodeEnvironmentBasicRoot>.Create(group, @"EffectiveAccountWideName", () => group.EffectiveAccountWideName.Value, v => group.EffectiveAccountWideName.Update(v)), values);
                propertyVisitor.VisitBoolProperty<NodeEnvironmentBasicRoot>(currentGroup, group, LensPropBool<NodeEnvironmentBasicRoot>.Create(group, @"DisableLoopbackConnectionWhenAccountAssociated", () => group.DisableLoopbackConnectionWhenAccountAssociated.Value, v => group.DisableLoopbackConnectionWhenAccountAssociated.Update(v)), values);
                break;
            }
        }

        /// <summary>
        /// Matching uses string equality, which is ordinal and case-sensitive, so a name such as
        /// "connectedtags" matches nothing and no visit happens.
        /// </summary>
        public void VisitSpecificProperty (IBlipDataGroup currentGroup, string propertyName, IBlipDataGroupPropertyVisitorDispatcher propertyVisitor, IBlipDataGroupPropertyVisitorDispatcherModelValues? values)
        {
            switch (currentGroup)
            {
            case NodeEnvironmentBasicRoot group:
                if (propertyName == @"ConnectedTags")
                {
                    propertyVisitor.VisitShapeKeyedCollectionProperty<NodeEnvironmentBasicRoot, ConnectedTag, Guid>(currentGroup, group, LensPropShapeKeyedCollection<NodeEnvironmentBasicRoot, ConnectedTag, Guid>.Create(group, @"ConnectedTags", () => group.ConnectedTags.Value, v => group.ConnectedTags.Update(v)), values);
                    // Leaves the switch once the matching property is visited, so the later name
                    // checks are skipped.
                    break;
                }
                if (propertyName == @"LicenseGroupID")
                {
                    propertyVisitor.VisitGuidProperty<NodeEnvironmentBasicRoot>(currentGroup, group, LensPropGuid<NodeEnvironmentBasicRoot>.Create(group, @"LicenseGroupID", () => group.LicenseGroupID.Value, v => group.LicenseGroupID.Update(v)), values);
                    break;
                }
                if (propertyName == @"EffectiveAccountWideName")
                {
                    propertyVisitor.VisitStringProperty<NodeEnvironmentBasicRoot>(currentGroup, group, LensPropString<NodeEnvironmentBasicRoot>.Create(group, @"EffectiveAccountWideName", () => group.EffectiveAccountWideName.Value, v => group.EffectiveAccountWideName.Update(v)), values);
                    break;
                }
                if (propertyName == @"DisableLoopbackConnectionWhenAccountAssociated")
                {
                    propertyVisitor.VisitBoolProperty<NodeEnvironmentBasicRoot>(currentGroup, group, LensPropBool<NodeEnvironmentBasicRoot>.Create(group, @"DisableLoopbackConnectionWhenAccountAssociated", () => group.DisableLoopbackConnectionWhenAccountAssociated.Value, v => group.DisableLoopbackConnectionWhenAccountAssociated.Update(v)), values);
                }
                // Reached after the last check whether or not any name matched, ending the switch
                // with at most one property visited.
                break;
            }
        }
    }
}
