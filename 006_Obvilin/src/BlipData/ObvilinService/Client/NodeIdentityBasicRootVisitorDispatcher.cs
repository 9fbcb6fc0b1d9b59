/*
 * Lets a generic property visitor read and write the node identity fields of a
 * NodeIdentityBasicRoot group by name. For each field, a lens is built around a getter over the
 * group's typed property and a setter that updates the matching entry in the group's value holder.
 * VisitProperties walks the four fields in a fixed order, and VisitSpecificProperty selects a
 * single one. The group has no child groups.
 */
using Obvilin.Service.Shared;
using Obvilin.Service.Shared.BlipData;
using System;
using System.Collections.Generic;
using System.IO;

namespace Obvilin.BlipData.ObvilinService.Client
{
    /// <summary>
    /// Stateless. All four methods act only when the group is a NodeIdentityBasicRoot; for any
    /// other object, or null, they return null, an empty sequence or nothing.
    /// </summary>
    internal class NodeIdentityBasicRootVisitorDispatcher : IBlipDataGroupVisitorDispatcher
    {
        /// <summary>
        /// Single shared instance. Because the class holds no state, concurrent or repeated use
        /// shares nothing between calls.
        /// </summary>
        public static NodeIdentityBasicRootVisitorDispatcher VisitorDispatcher { get; } = new NodeIdentityBasicRootVisitorDispatcher();

        /// <summary>
        /// The type check has an empty body, so no sub-group name is ever resolved and null comes
        /// back every time.
        /// </summary>
        public (IHasGroupPath group, IBlipDataGroupVisitorDispatcher dispatcher)? FindSubGroup(IHasGroupPath currentGroup, string group)
        {
            if (currentGroup as NodeIdentityBasicRoot is NodeIdentityBasicRoot g)
            {
            }

            return null;
        }

        /// <summary>
        /// yield break makes the sequence empty for matching groups, and falling off the end makes
        /// it empty for the rest.
        /// </summary>
        public IEnumerable<(IHasGroupPath group, IBlipDataGroupVisitorDispatcher dispatcher)> EnumerateSubGroups(IHasGroupPath currentGroup)
        {
            if (currentGroup as NodeIdentityBasicRoot is NodeIdentityBasicRoot g)
            {
                yield break;
            }
        }

        /// <summary>
        /// The order of visits is NodeID, IdentityCertificates, EnvironmentID, UpdateChannel. The
        /// setter keys and type arguments mirror the getters: Guid? for both IDs and string for
        /// UpdateChannel.
        /// </summary>
        public void VisitProperties(IHasGroupPath currentGroup, IBlipDataGroupPropertyVisitorDispatcher propertyVisitor, IBlipDataGroupPropertyVisitorDispatcherModelValues values)
        {
            if (currentGroup as NodeIdentityBasicRoot is NodeIdentityBasicRoot g)
            {
                propertyVisitor.VisitGuidProperty<NodeIdentityBasicRoot>(currentGroup, g, LensPropGuid<NodeIdentityBasicRoot>.Create(g, "NodeID", () => g.NodeID.Value, v => { ((Obvilin.Service.Shared.ValueHolder)(((Obvilin.Service.Shared.IHasValueHolder)g).ValueHolder)).GetMutableValue<Guid?>("NodeID").Update(v); }), values);
                // IdentityCertificates is a shape, so its lens also carries a factory that returns
                // an empty instance through IdentityCertificates.CreateBlankSlate.
                propertyVisitor.VisitShapeProperty<NodeIdentityBasicRoot, global::Obvilin.BlipData.Common.IdentityCertificates>(currentGroup, g, LensPropShape<NodeIdentityBasicRoot, global::Obvilin.BlipData.Common.IdentityCertificates>.Create(g, "IdentityCertificates", () => g.IdentityCertificates.Value, v => { ((Obvilin.Service.Shared.ValueHolder)(((Obvilin.Service.Shared.IHasValueHolder)g).ValueHolder)).GetMutableValue<global::Obvilin.BlipData.Common.IdentityCertificates>("IdentityCertificates").Update(v); }, () => global::Obvilin.BlipData.Common.IdentityCertificates.CreateBlankSlate()), values);
                propertyVisitor.VisitGuidProperty<NodeIdentityBasicRoot>(currentGroup, g, LensPropGuid<NodeIdentityBasicRoot>.Create(g, "EnvironmentID", () => g.EnvironmentID.Value, v => { ((Obvilin.Service.Shared.ValueHolder)(((Obvilin.Service.Shared.IHasValueHolder)g).ValueHolder)).GetMutableValue<Guid?>("EnvironmentID").Update(v); }), values);
                propertyVisitor.VisitStringProperty<NodeIdentityBasicRoot>(currentGroup, g, LensPropString<NodeIdentityBasicRoot>.Create(g, "UpdateChannel", () => g.UpdateChannel.Value, v => { ((Obvilin.Service.Shared.ValueHolder)(((Obvilin.Service.Shared.IHasValueHolder)g).ValueHolder)).GetMutableValue<string>("UpdateChannel").Update(v); }), values);
            }
        }

        /// <summary>
        /// The name strings checked here must match the lens names used in VisitProperties exactly.
        /// Otherwise a field reachable by one method would be missing from the other.
        /// </summary>
        public void VisitSpecificProperty(IHasGroupPath currentGroup, string propertyName, IBlipDataGroupPropertyVisitorDispatcher propertyVisitor, IBlipDataGroupPropertyVisitorDispatcherModelValues values)
        {
            if (currentGroup as NodeIdentityBasicRoot is NodeIdentityBasicRoot g)
            {
                // The match is ordinal and case-sensitive, and the first match returns at once.
                if (propertyName == "NodeID")
                {
                    propertyVisitor.VisitGuidProperty<NodeIdentityBasicRoot>(currentGroup, g, LensPropGuid<NodeIdentityBasicRoot>.Create(g, "NodeID", () => g.NodeID.Value, v => { ((Obvilin.Service.Shared.ValueHolder)(((Obvilin.Service.Shared.IHasValueHolder)g).ValueHolder)).GetMutableValue<Guid?>("NodeID").Update(v); }), values);
                    return;
                }

                if (propertyName == "IdentityCertificates")
                {
                    propertyVisitor.VisitShapeProperty<NodeIdentityBasicRoot, global::Obvilin.BlipData.Common.IdentityCertificates>(currentGroup, g, LensPropShape<NodeIdentityBasicRoot, global::Obvilin.BlipData.Common.IdentityCertificates>.Create(g, "IdentityCertificates", () => g.IdentityCertificates.Value, v => { ((Obvilin.Service.Shared.ValueHolder)(((Obvilin.Service.Shared.IHasValueHolder)g).ValueHolder)).GetMutableValue<global::Obvilin.BlipData.Common.IdentityCertificates>("IdentityCertificates").Update(v); }, () => global::Obvilin.BlipData.Common.IdentityCertificates.CreateBlankSlate()), values);
                    return;
                }

                if (propertyName == "EnvironmentID")
                {
                    propertyVisitor.VisitGuidProperty<NodeIdentityBasicRoot>(currentGroup, g, LensPropGuid<NodeIdentityBasicRoot>.Create(g, "EnvironmentID", () => g.EnvironmentID.Value, v => { ((Obvilin.Service.Shared.ValueHolder)(((Obvilin.Service.Shared.IHasValueHolder)g).ValueHolder)).GetMutableValue<Guid?>("EnvironmentID").Update(v); }), values);
                    return;
                }

                // After this branch, an unrecognised name leaves the method with the visitor never
                // invoked.
                if (propertyName == "UpdateChannel")
                {
                    propertyVisitor.VisitStringProperty<NodeIdentityBasicRoot>(currentGroup, g, LensPropString<NodeIdentityBasicRoot>.Create(g, "UpdateChannel", () => g.UpdateChannel.Value, v => { ((Obvilin.Service.Shared.ValueHolder)(((Obvilin.Service.Shared.IHasValueHolder)g).ValueHolder)).GetMutableValue<string>("UpdateChannel").Update(v); }), values);
                    return;
                }
            }
        }
    }
}
