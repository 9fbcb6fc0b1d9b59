/*
 * Exposes the four properties of a NodeEnvironmentBasicRoot to a property visitor. Each property
 * is wrapped in a lens whose getter reads the property's Value and whose setter calls its Update,
 * so the visitor can read or write it through typed Visit calls without knowing the group type.
 * The group is a leaf, so FindSubGroup returns null and EnumerateSubGroups yields an empty
 * sequence. VisitProperties visits all four in a fixed order, while VisitSpecificProperty visits
 * only the one whose name is given.
 */
using Obvilin.BlipData;
using Obvilin.Service.Shared;
using Obvilin.Service.Shared.BlipData;
using System;
using System.Collections.Generic;

namespace Obvilin.BlipData.ObvilinService.Hoster {
	internal class NodeEnvironmentBasicRootVisitorDispatcher : IBlipDataGroupVisitorDispatcher {
		/// <summary>
		/// The class holds no fields, so this one shared instance can serve every group of this
		/// type.
		/// </summary>
		public static NodeEnvironmentBasicRootVisitorDispatcher VisitorDispatcher { get; } = new NodeEnvironmentBasicRootVisitorDispatcher();
		public (IHasGroupPath group, IBlipDataGroupVisitorDispatcher dispatcher)? FindSubGroup(IHasGroupPath currentGroup, string group) => null;
		public IEnumerable<(IHasGroupPath group, IBlipDataGroupVisitorDispatcher dispatcher)> EnumerateSubGroups(IHasGroupPath currentGroup) {
			if(currentGroup is NodeEnvironmentBasicRoot castCurrentGroup) {
			}
			// An empty sequence rather than null, so callers can iterate the result without
			// checking for null.
			yield break;
		}
		public void VisitProperties(IHasGroupPath currentGroup, IBlipDataGroupPropertyVisitorDispatcher propertyVisitor, IBlipDataGroupPropertyVisitorDispatcherModelValues values) {
			// A group of any other type visits nothing and raises no error.
			if(currentGroup is NodeEnvironmentBasicRoot castCurrentGroup) {
				// ConnectedTags is a collection of ConnectedTag keyed by Guid. The lambdas capture
				// the group, so the lens reads and writes the live property whenever the visitor
				// invokes it, not a copy taken here.
				propertyVisitor.VisitShapeKeyedCollectionProperty(currentGroup, castCurrentGroup, LensPropShapeKeyedCollection<NodeEnvironmentBasicRoot, Obvilin.BlipData.Common.ConnectedTag, Guid>.Create(castCurrentGroup, nameof(NodeEnvironmentBasicRoot.ConnectedTags), () => castCurrentGroup.ConnectedTags.Value, v => castCurrentGroup.ConnectedTags.Update(v)), values);
				propertyVisitor.VisitGuidProperty(currentGroup, castCurrentGroup, LensPropGuid<NodeEnvironmentBasicRoot>.Create(castCurrentGroup, nameof(NodeEnvironmentBasicRoot.LicenseGroupID), () => castCurrentGroup.LicenseGroupID.Value, v => castCurrentGroup.LicenseGroupID.Update(v)), values);
				propertyVisitor.VisitStringProperty(currentGroup, castCurrentGroup, LensPropString<NodeEnvironmentBasicRoot>.Create(castCurrentGroup, nameof(NodeEnvironmentBasicRoot.EffectiveAccountWideName), () => castCurrentGroup.EffectiveAccountWideName.Value, v => castCurrentGroup.EffectiveAccountWideName.Update(v)), values);
				propertyVisitor.VisitBoolProperty(currentGroup, castCurrentGroup, LensPropBool<NodeEnvironmentBasicRoot>.Create(castCurrentGroup, nameof(NodeEnvironmentBasicRoot.DisableLoopbackConnectionWhenAccountAssociated), () => castCurrentGroup.DisableLoopbackConnectionWhenAccountAssociated.Value, v => castCurrentGroup.DisableLoopbackConnectionWhenAccountAssociated.Update(v)), values);
			}
		}
		/// <summary>
		/// propertyName is compared against nameof values with exact, case-sensitive equality. For
		/// example, "LicenseGroupID" causes exactly one VisitGuidProperty call, while
		/// "licenseGroupId" or an unknown name visits nothing. Each lens here duplicates the one
		/// built in VisitProperties, so a change to one method must be made in the other too.
		/// </summary>
		public void VisitSpecificProperty(IHasGroupPath currentGroup, string propertyName, IBlipDataGroupPropertyVisitorDispatcher propertyVisitor, IBlipDataGroupPropertyVisitorDispatcherModelValues values) {
			if(currentGroup is NodeEnvironmentBasicRoot castCurrentGroup) {
				// These are separate if statements, but the four names are distinct, so at most
				// one branch runs per call.
				if(propertyName == nameof(NodeEnvironmentBasicRoot.ConnectedTags)) {
					propertyVisitor.VisitShapeKeyedCollectionProperty(currentGroup, castCurrentGroup, LensPropShapeKeyedCollection<NodeEnvironmentBasicRoot, Obvilin.BlipData.Common.ConnectedTag, Guid>.Create(castCurrentGroup, nameof(NodeEnvironmentBasicRoot.ConnectedTags), () => castCurrentGroup.ConnectedTags.Value, v => castCurrentGroup.ConnectedTags.Update(v)), values);
				}
				if(propertyName == nameof(NodeEnvironmentBasicRoot.LicenseGroupID)) {
					propertyVisitor.VisitGuidProperty(currentGroup, castCurrentGroup, LensPropGuid<NodeEnvironmentBasicRoot>.Create(castCurrentGroup, nameof(NodeEnvironmentBasicRoot.LicenseGroupID), () => castCurrentGroup.LicenseGroupID.Value, v => castCurrentGroup.LicenseGroupID.Update(v)), values);
				}
				if(propertyName == nameof(NodeEnvironmentBasicRoot.EffectiveAccountWideName)) {
					propertyVisitor.VisitStringProperty(currentGroup, castCurrentGroup, LensPropString<NodeEnvironmentBasicRoot>.Create(castCurrentGroup, nameof(NodeEnvironmentBasicRoot.EffectiveAccountWideName), () => castCurrentGroup.EffectiveAccountWideName.Value, v => castCurrentGroup.EffectiveAccountWideName.Update(v)), values);
				}
				if(propertyName == nameof(NodeEnvironmentBasicRoot.DisableLoopbackConnectionWhenAccountAssociated)) {
					propertyVisitor.VisitBoolProperty(currentGroup, castCurrentGroup, LensPropBool<NodeEnvironmentBasicRoot>.Create(castCurrentGroup, nameof(NodeEnvironmentBasicRoot.DisableLoopbackConnectionWhenAccountAssociated), () => castCurrentGroup.DisableLoopbackConnectionWhenAccountAssociated.Value, v => castCurrentGroup.DisableLoopbackConnectionWhenAccountAssociated.Update(v)), values);
				}
			}
		}
	}
}
