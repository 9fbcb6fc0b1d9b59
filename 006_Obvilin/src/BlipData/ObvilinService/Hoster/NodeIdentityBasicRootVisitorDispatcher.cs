/*
 * Exposes the four properties of a NodeIdentityBasicRoot (NodeID, IdentityCertificates,
 * EnvironmentID and UpdateChannel) to a property visitor. Each property is wrapped in a lens of
 * getter and setter delegates over its Value and Update members. The group has no subgroups, so
 * lookup returns null and enumeration yields nothing. VisitProperties visits every property in a
 * fixed order, while VisitSpecificProperty visits only the one named.
 */
using Obvilin.BlipData;
using Obvilin.Service.Shared;
using Obvilin.Service.Shared.BlipData;
using System.Collections.Generic;

namespace Obvilin.BlipData.ObvilinService.Hoster {
	internal class NodeIdentityBasicRootVisitorDispatcher : IBlipDataGroupVisitorDispatcher {
		/// <summary>
		/// The dispatcher has no state, so this single shared instance is reused for every
		/// NodeIdentityBasicRoot.
		/// </summary>
		public static NodeIdentityBasicRootVisitorDispatcher VisitorDispatcher { get; } = new NodeIdentityBasicRootVisitorDispatcher();
		public (IHasGroupPath group, IBlipDataGroupVisitorDispatcher dispatcher)? FindSubGroup(IHasGroupPath currentGroup, string group) => null;
		public IEnumerable<(IHasGroupPath group, IBlipDataGroupVisitorDispatcher dispatcher)> EnumerateSubGroups(IHasGroupPath currentGroup) {
			if(currentGroup is NodeIdentityBasicRoot castCurrentGroup) {
			}
			// The result is an empty sequence, never null.
			yield break;
		}
		public void VisitProperties(IHasGroupPath currentGroup, IBlipDataGroupPropertyVisitorDispatcher propertyVisitor, IBlipDataGroupPropertyVisitorDispatcherModelValues values) {
			// A currentGroup of another type passes through without any visit or exception.
			if(currentGroup is NodeIdentityBasicRoot castCurrentGroup) {
				propertyVisitor.VisitGuidProperty(currentGroup, castCurrentGroup, LensPropGuid<NodeIdentityBasicRoot>.Create(castCurrentGroup, nameof(NodeIdentityBasicRoot.NodeID), () => castCurrentGroup.NodeID.Value, v => castCurrentGroup.NodeID.Update(v)), values);
				// IdentityCertificates is a shape, so its lens takes a fourth delegate besides
				// getter and setter: a factory returning IdentityCertificates.CreateBlankSlate().
				// The guid and string lenses here take no such argument.
				propertyVisitor.VisitShapeProperty(currentGroup, castCurrentGroup, LensPropShape<NodeIdentityBasicRoot, Obvilin.BlipData.Common.IdentityCertificates>.Create(castCurrentGroup, nameof(NodeIdentityBasicRoot.IdentityCertificates), () => castCurrentGroup.IdentityCertificates.Value, v => castCurrentGroup.IdentityCertificates.Update(v), () => Obvilin.BlipData.Common.IdentityCertificates.CreateBlankSlate()), values);
				propertyVisitor.VisitGuidProperty(currentGroup, castCurrentGroup, LensPropGuid<NodeIdentityBasicRoot>.Create(castCurrentGroup, nameof(NodeIdentityBasicRoot.EnvironmentID), () => castCurrentGroup.EnvironmentID.Value, v => castCurrentGroup.EnvironmentID.Update(v)), values);
				propertyVisitor.VisitStringProperty(currentGroup, castCurrentGroup, LensPropString<NodeIdentityBasicRoot>.Create(castCurrentGroup, nameof(NodeIdentityBasicRoot.UpdateChannel), () => castCurrentGroup.UpdateChannel.Value, v => castCurrentGroup.UpdateChannel.Update(v)), values);
			}
		}
		/// <summary>
		/// A name matches only if it equals the nameof value exactly. For example, "UpdateChannel"
		/// triggers one VisitStringProperty call, while any other string, or a group of another
		/// type, triggers none. The lens arguments repeat those in VisitProperties and must be kept
		/// identical to them.
		/// </summary>
		public void VisitSpecificProperty(IHasGroupPath currentGroup, string propertyName, IBlipDataGroupPropertyVisitorDispatcher propertyVisitor, IBlipDataGroupPropertyVisitorDispatcherModelValues values) {
			if(currentGroup is NodeIdentityBasicRoot castCurrentGroup) {
				if(propertyName == nameof(NodeIdentityBasicRoot.NodeID)) {
					propertyVisitor.VisitGuidProperty(currentGroup, castCurrentGroup, LensPropGuid<NodeIdentityBasicRoot>.Create(castCurrentGroup, nameof(NodeIdentityBasicRoot.NodeID), () => castCurrentGroup.NodeID.Value, v => castCurrentGroup.NodeID.Update(v)), values);
				}
				if(propertyName == nameof(NodeIdentityBasicRoot.IdentityCertificates)) {
					// The blank-slate factory must match the one passed in VisitProperties, so a
					// visit of this single property gets the same lens as a full visit.
					propertyVisitor.VisitShapeProperty(currentGroup, castCurrentGroup, LensPropShape<NodeIdentityBasicRoot, Obvilin.BlipData.Common.IdentityCertificates>.Create(castCurrentGroup, nameof(NodeIdentityBasicRoot.IdentityCertificates), () => castCurrentGroup.IdentityCertificates.Value, v => castCurrentGroup.IdentityCertificates.Update(v), () => Obvilin.BlipData.Common.IdentityCertificates.CreateBlankSlate()), values);
				}
				if(propertyName == nameof(NodeIdentityBasicRoot.EnvironmentID)) {
					propertyVisitor.VisitGuidProperty(currentGroup, castCurrentGroup, LensPropGuid<NodeIdentityBasicRoot>.Create(castCurrentGroup, nameof(NodeIdentityBasicRoot.EnvironmentID), () => castCurrentGroup.EnvironmentID.Value, v => castCurrentGroup.EnvironmentID.Update(v)), values);
				}
				if(propertyName == nameof(NodeIdentityBasicRoot.UpdateChannel)) {
					propertyVisitor.VisitStringProperty(currentGroup, castCurrentGroup, LensPropString<NodeIdentityBasicRoot>.Create(castCurrentGroup, nameof(NodeIdentityBasicRoot.UpdateChannel), () => castCurrentGroup.UpdateChannel.Value, v => castCurrentGroup.UpdateChannel.Update(v)), values);
				}
			}
		}
	}
}
