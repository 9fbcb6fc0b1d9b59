/*
 * Defines two root configuration groups for a node: one holds the node's identity values (two
 * nullable Guids, certificates and an update-channel string), the other free-text extra
 * information. Both are written in the IBlipDataGroup form that generic code walks by name. Each
 * group reports its property names, has no sub-groups and hands out a dispatcher. For the identity
 * group, that dispatcher wraps each ConfigurationValue in a getter/setter lens and passes it to
 * the matching Visit method of a property visitor. It does this either for all four properties in
 * order or for one property looked up by name.
 */
#nullable enable
using System;
using Obvilin.BlipData.Common;
using Obvilin.Service;
using Obvilin.Service.Shared;
using Obvilin.Service.Shared.BlipData;
namespace Obvilin.BlipData.ObvilinService.Client
{
    using System.Collections.Generic;

    /// <summary>
    /// Represents an identity of a node Obvilin instance.
    /// </summary>
    public class NodeIdentityBasicRoot : IBlipDataGroup, IBlipRootGroup
    {
        public ConfigurationValue<Guid?> NodeID { get; }
        
        public ConfigurationValue<IdentityCertificates> IdentityCertificates { get; }
        
        public ConfigurationValue<Guid?> EnvironmentID { get; }
        
        public ConfigurationValue<string?> UpdateChannel { get; }

        /// <summary>
        /// Names come back in the same order VisitProperties visits them, so keep this list in step
        /// with the lenses there and the branches in VisitSpecificProperty.
        /// </summary>
        IEnumerable<string> IBlipDataGroup.GetPropertyNames()
        {
            yield return "NodeID";
            yield return "IdentityCertificates";
            yield return "EnvironmentID";
            yield return "UpdateChannel";
        }

        /// <summary>
        /// Every property is reported as settable, matching the setter each lens in the dispatcher
        /// passes through.
        /// </summary>
        IEnumerable<string> IBlipDataGroup.GetSettablePropertyNames()
        {
            yield return "NodeID";
            yield return "IdentityCertificates";
            yield return "EnvironmentID";
            yield return "UpdateChannel";
        }

        /// <summary>
        /// A leaf group with no children, which is why the dispatcher's EnumerateSubGroups and
        /// FindSubGroup return nothing either.
        /// </summary>
        IEnumerable<IBlipDataGroup> IBlipDataGroup.GetSubGroups()
        {
            return Array.Empty<IBlipDataGroup>();
        }

        IEnumerable<Type> IBlipDataGroup.GetSubGroupTypes()
        {
            return Array.Empty<Type>();
        }

        /// <summary>
        /// Returns a new instance rather than a copy, so no values from this group are carried
        /// over.
        /// </summary>
        IBlipDataGroup IBlipDataGroup.CreateBlankSlate()
        {
            return new NodeIdentityBasicRoot();
        }

        /// <summary>
        /// Flags this group as an identity group, unlike NodeIdentityExtraInformationBasicRoot
        /// below, which returns false.
        /// </summary>
        bool IBlipDataGroup.IsIdentityGroup => true;

        /// <summary>
        /// Every instance returns the same static dispatcher, which has no per-group fields and is
        /// handed the group on each call.
        /// </summary>
        public IBlipDataGroupVisitorDispatcher VisitorDispatcher => NodeIdentityBasicRootVisitorDispatcher.VisitorDispatcher;
    }

    internal class NodeIdentityBasicRootVisitorDispatcher : IBlipDataGroupVisitorDispatcher
    {
        public static NodeIdentityBasicRootVisitorDispatcher VisitorDispatcher { get; } = new NodeIdentityBasicRootVisitorDispatcher();

        /// <summary>
        /// Yields nothing whether or not currentGroup is a NodeIdentityBasicRoot, so callers get an
        /// empty sequence rather than null.
        /// </summary>
        public IEnumerable<ValueTuple<IBlipDataGroup, IBlipDataGroupVisitorDispatcher>> EnumerateSubGroups(IBlipDataGroup currentGroup)
        {
            // No sub-groups.
            if (!(currentGroup is NodeIdentityBasicRoot g))
            {
                yield break;
            }
        }

        public (IBlipDataGroup subGroup, IBlipDataGroupVisitorDispatcher subGroupVisitor)? FindSubGroup(IBlipDataGroup currentGroup, string group)
        {
            // No sub-groups.
            return null;
        }

        /// <summary>
        /// Builds the lenses anew on each call with closures over g, so reads and writes go
        /// straight to the live ConfigurationValue. A group of another type is skipped without
        /// error. The certificates lens also carries a factory that calls
        /// IdentityCertificates.CreateBlankSlate.
        /// </summary>
        public void VisitProperties(IBlipDataGroup currentGroup, IBlipDataGroupPropertyVisitorDispatcher propertyVisitor, IBlipDataGroupPropertyVisitorDispatcherModelValues? values)
        {
            if (currentGroup is NodeIdentityBasicRoot g)
            {
                propertyVisitor.VisitGuidProperty(currentGroup, g, LensPropGuid<NodeIdentityBasicRoot>.Create(g, "NodeID", () => g.NodeID.GetValue(), v => g.NodeID.SetValue(v)), values);
                propertyVisitor.VisitShapeProperty(currentGroup, g, LensPropShape<NodeIdentityBasicRoot, IdentityCertificates>.Create(g, "IdentityCertificates", () => g.IdentityCertificates.GetValue(), v => g.IdentityCertificates.SetValue(v), () => IdentityCertificates.CreateBlankSlate()), values);
                propertyVisitor.VisitGuidProperty(currentGroup, g, LensPropGuid<NodeIdentityBasicRoot>.Create(g, "EnvironmentID", () => g.EnvironmentID.GetValue(), v => g.EnvironmentID.SetValue(v)), values);
                propertyVisitor.VisitStringProperty(currentGroup, g, LensPropString<NodeIdentityBasicRoot>.Create(g, "UpdateChannel", () => g.UpdateChannel.GetValue(), v => g.UpdateChannel.SetValue(v)), values);
            }
        }

        /// <summary>
        /// Uses string == to match names, which is ordinal and case-sensitive. For example,
        /// "nodeid" or any unknown name visits nothing and raises no error, and at most one
        /// property is visited per call.
        /// </summary>
        public void VisitSpecificProperty(IBlipDataGroup currentGroup, string propertyName, IBlipDataGroupPropertyVisitorDispatcher propertyVisitor, IBlipDataGroupPropertyVisitorDispatcherModelValues? values)
        {
            if (currentGroup is NodeIdentityBasicRoot g)
            {
                if (propertyName == "NodeID")
                {
                    propertyVisitor.VisitGuidProperty(currentGroup, g, LensPropGuid<NodeIdentityBasicRoot>.Create(g, "NodeID", () => g.NodeID.GetValue(), v => g.NodeID.SetValue(v)), values);
                }
                else if (propertyName == "IdentityCertificates")
                {
                    propertyVisitor.VisitShapeProperty(currentGroup, g, LensPropShape<NodeIdentityBasicRoot, IdentityCertificates>.Create(g, "IdentityCertificates", () => g.IdentityCertificates.GetValue(), v => g.IdentityCertificates.SetValue(v), () => IdentityCertificates.CreateBlankSlate()), values);
                }
                else if (propertyName == "EnvironmentID")
                {
                    propertyVisitor.VisitGuidProperty(currentGroup, g, LensPropGuid<NodeIdentityBasicRoot>.Create(g, "EnvironmentID", () => g.EnvironmentID.GetValue(), v => g.EnvironmentID.SetValue(v)), values);
                }
                else if (propertyName == "UpdateChannel")
                {
                    propertyVisitor.VisitStringProperty(currentGroup, g, LensPropString<NodeIdentityBasicRoot>.Create(g, "UpdateChannel", () => g.UpdateChannel.GetValue(), v => g.UpdateChannel.SetValue(v)), values);
                }
            }
        }
    }

    /// <summary>
    /// Represents extra metadata for a NodeIdentityBasic.
    /// </summary>
    public class NodeIdentityExtraInformationBasicRoot : IBlipDataGroup, IBlipRootGroup
    {
        public ConfigurationValue<string?> Nickname { get; }
        
        public ConfigurationValue<string?> Color { get; }
        
        public ConfigurationValue<string?> Notes { get; }

        /// <summary>
        /// Same fixed order as GetSettablePropertyNames below, because all three properties are
        /// settable.
        /// </summary>
        IEnumerable<string> IBlipDataGroup.GetPropertyNames()
        {
            yield return "Nickname";
            yield return "Color";
            yield return "Notes";
        }

        IEnumerable<string> IBlipDataGroup.GetSettablePropertyNames()
        {
            yield return "Nickname";
            yield return "Color";
            yield return "Notes";
        }

        IEnumerable<IBlipDataGroup> IBlipDataGroup.GetSubGroups()
        {
            return Array.Empty<IBlipDataGroup>();
        }

        IEnumerable<Type> IBlipDataGroup.GetSubGroupTypes()
        {
            return Array.Empty<Type>();
        }

        IBlipDataGroup IBlipDataGroup.CreateBlankSlate()
        {
            return new NodeIdentityExtraInformationBasicRoot();
        }

        /// <summary>
        /// Returns false, so code that checks this flag does not treat this group as an identity
        /// group.
        /// </summary>
        bool IBlipDataGroup.IsIdentityGroup => false;

        /// <summary>
        /// Reads the dispatcher from a static property on its dispatcher type instead of holding
        /// one per instance.
        /// </summary>
        public IBlipDataGroupVisitorDispatcher VisitorDispatcher => NodeIdentityExtraInformationBasicRootVisitorDispatcher.VisitorDispatcher;
    }
}
