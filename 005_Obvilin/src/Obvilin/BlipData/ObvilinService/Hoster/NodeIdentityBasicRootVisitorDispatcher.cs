/*
 * Routes visitors over a NodeIdentityBasicRoot group's four hosted values and offers no subgroups.
 * A visitor either walks every property in a fixed order or asks for one by name. Each visit hands
 * it a lens whose getter and setter close over the typed group, so reads and writes reach the live
 * hosted value. Groups of any other type are ignored rather than rejected.
 */
using Obvilin.Service.Shared.BlipData;
using System.Collections.Generic;

namespace Obvilin.BlipData.ObvilinService.Hoster
{
    class NodeIdentityBasicRootVisitorDispatcher : IBlipDataGroupVisitorDispatcher
    {
        /// <summary>
        /// Holds no state, so this single shared instance serves every group; everything per call
        /// arrives through the parameters.
        /// </summary>
        public static NodeIdentityBasicRootVisitorDispatcher VisitorDispatcher { get; } = new NodeIdentityBasicRootVisitorDispatcher();

        /// <summary>
        /// Returns null for every name, so lookups by group name never succeed here.
        /// </summary>
        public (IBlipDataGroup, IBlipDataGroupVisitorDispatcher)? FindSubGroup(IBlipDataGroup currentGroup, string group)
        {
            return null;
        }

        /// <summary>
        /// Being an iterator, nothing runs until the caller enumerates, and the sequence it yields
        /// is always empty.
        /// </summary>
        public IEnumerable<(IBlipDataGroup, IBlipDataGroupVisitorDispatcher)> EnumerateSubGroups(IBlipDataGroup currentGroup)
        {
            NodeIdentityBasicRoot? typed;

            if ((typed = currentGroup as NodeIdentityBasicRoot) != null)
            {
            }

            yield break;
        }

        public void VisitProperties(IBlipDataGroup currentGroup, IBlipDataGroupPropertyVisitorDispatcher propertyVisitor, IBlipDataGroupPropertyVisitorDispatcherModelValues? values)
        {
            NodeIdentityBasicRoot? typed;

            // The as-cast gives null for a group of another type, which makes the whole call a
            // silent no-op.
            if ((typed = currentGroup as NodeIdentityBasicRoot) != null)
            {
                // The order of these calls is the visit order: NodeID, IdentityCertificates,
                // EnvironmentID, UpdateChannel. The getter lambdas read Value when the lens calls
                // them, not here.
                propertyVisitor.VisitGuidProperty(currentGroup, typed, LensPropGuid<NodeIdentityBasicRoot>.Create(typed, "NodeID", () => typed.NodeID.Value, v => typed.NodeID.Update(v)), values);
                // Besides a getter and setter, the shape lens receives a factory for a blank
                // IdentityCertificates as a delegate, so none is built unless the lens invokes it.
                propertyVisitor.VisitShapeProperty(currentGroup, typed, LensPropShape<NodeIdentityBasicRoot, Obvilin.BlipData.Common.IdentityCertificates>.Create(typed, "IdentityCertificates", () => typed.IdentityCertificates.Value!, v => typed.IdentityCertificates.Update(v), () => Obvilin.BlipData.Common.IdentityCertificates.CreateBlankSlate()), values);
                propertyVisitor.VisitGuidProperty(currentGroup, typed, LensPropGuid<NodeIdentityBasicRoot>.Create(typed, "EnvironmentID", () => typed.EnvironmentID.Value, v => typed.EnvironmentID.Update(v)), values);
                propertyVisitor.VisitStringProperty(currentGroup, typed, LensPropString<NodeIdentityBasicRoot>.Create(typed, "UpdateChannel", () => typed.UpdateChannel.Value!, v => typed.UpdateChannel.Update(v)), values);
            }
        }

        public void VisitSpecificProperty(IBlipDataGroup currentGroup, string propertyName, IBlipDataGroupPropertyVisitorDispatcher propertyVisitor, IBlipDataGroupPropertyVisitorDispatcherModelValues? values)
        {
            NodeIdentityBasicRoot? typed;

            if ((typed = currentGroup as NodeIdentityBasicRoot) != null)
            {
                // Names compare ordinally and case-sensitively: "NodeID" matches, while "nodeId"
                // falls through to the final return and visits nothing.
                if (propertyName == "NodeID")
                {
                    propertyVisitor.VisitGuidProperty(currentGroup, typed, LensPropGuid<NodeIdentityBasicRoot>.Create(typed, "NodeID", () => typed.NodeID.Value, v => typed.NodeID.Update(v)), values);
                    return;
                }

                if (propertyName == "IdentityCertificates")
                {
                    propertyVisitor.VisitShapeProperty(currentGroup, typed, LensPropShape<NodeIdentityBasicRoot, Obvilin.BlipData.Common.IdentityCertificates>.Create(typed, "IdentityCertificates", () => typed.IdentityCertificates.Value!, v => typed.IdentityCertificates.Update(v), () => Obvilin.BlipData.Common.IdentityCertificates.CreateBlankSlate()), values);
                    return;
                }

                if (propertyName == "EnvironmentID")
                {
                    propertyVisitor.VisitGuidProperty(currentGroup, typed, LensPropGuid<NodeIdentityBasicRoot>.Create(typed, "EnvironmentID", () => typed.EnvironmentID.Value, v => typed.EnvironmentID.Update(v)), values);
                    return;
                }

                if (propertyName == "UpdateChannel")
                {
                    propertyVisitor.VisitStringProperty(currentGroup, typed, LensPropString<NodeIdentityBasicRoot>.Create(typed, "UpdateChannel", () => typed.UpdateChannel.Value!, v => typed.UpdateChannel.Update(v)), values);
                    return;
                }

                // An unrecognised name ends the call with no visit and no error.
                return;
            }
        }
    }
}
