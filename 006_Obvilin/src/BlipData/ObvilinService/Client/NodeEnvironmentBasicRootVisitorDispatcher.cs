/*
 * Exposes the four properties of a NodeEnvironmentBasicRoot group to a property visitor. Each
 * property is wrapped in a lens whose getter reads the group's current value and whose setter
 * writes into the group's value holder under the same property name. The group has no child
 * groups, so lookup and enumeration come back empty. VisitProperties hands over every property in
 * one fixed order, while VisitSpecificProperty builds the same lens for a single named property.
 */
namespace Obvilin.BlipData.ObvilinService.Client
{
    internal class NodeEnvironmentBasicRootVisitorDispatcher : Obvilin.Service.Shared.BlipData.IBlipDataGroupVisitorDispatcher
    {
        public static NodeEnvironmentBasicRootVisitorDispatcher VisitorDispatcher { get; } = new NodeEnvironmentBasicRootVisitorDispatcher();

        public System.Nullable<System.ValueTuple<Obvilin.Service.Shared.IHasGroupPath, Obvilin.Service.Shared.BlipData.IBlipDataGroupVisitorDispatcher>> FindSubGroup(Obvilin.Service.Shared.IHasGroupPath currentGroup, string group)
        {
            // No case is listed, so every group, a NodeEnvironmentBasicRoot included, gets a null
            // result, and a path search stops here.
            switch (currentGroup)
            {
                default:
                    return default;
            }
        }

        public System.Collections.Generic.IEnumerable<System.ValueTuple<Obvilin.Service.Shared.IHasGroupPath, Obvilin.Service.Shared.BlipData.IBlipDataGroupVisitorDispatcher>> EnumerateSubGroups(Obvilin.Service.Shared.IHasGroupPath currentGroup)
        {
            // The iterator breaks on every input and gives an empty sequence, so a recursive walk
            // goes no deeper than this group.
            switch (currentGroup)
            {
                default:
                    yield break;
            }
        }

        public void VisitProperties(Obvilin.Service.Shared.IHasGroupPath currentGroup, Obvilin.Service.Shared.BlipData.IBlipDataGroupPropertyVisitorDispatcher propertyVisitor, Obvilin.Service.Shared.BlipData.IBlipDataGroupPropertyVisitorDispatcherModelValues values)
        {
            // The visit order is ConnectedTags, LicenseGroupID, EffectiveAccountWideName, then
            // DisableLoopbackConnectionWhenAccountAssociated. A group of any other type is passed
            // over without a call.
            switch (currentGroup)
            {
                case NodeEnvironmentBasicRoot g:
                    // The collection lens wraps the keyed collection stored under "ConnectedTags",
                    // with ConnectedTag items keyed by Guid, rather than a getter and setter pair.
                    // The casts require the group's value holder to be a ValueHolder, or an
                    // InvalidCastException is thrown.
                    propertyVisitor.VisitShapeKeyedCollectionProperty(currentGroup, g, Obvilin.Service.Shared.BlipData.LensPropShapeKeyedCollectionIncrementalUpdates<NodeEnvironmentBasicRoot, Obvilin.BlipData.Common.ConnectedTag, System.Guid>.Create(g, "ConnectedTags", ((Obvilin.Service.Shared.ValueHolder)((Obvilin.Service.Shared.IHasValueHolder)g).ValueHolder).GetKeyedCollection<Obvilin.BlipData.Common.ConnectedTag, System.Guid>("ConnectedTags")), values);
                    // One string both names the lens and keys the value holder slot. The getter
                    // reads g.LicenseGroupID.Value, and the setter updates the Nullable<Guid> slot
                    // with v.
                    propertyVisitor.VisitGuidProperty(currentGroup, g, Obvilin.Service.Shared.BlipData.LensPropGuid<NodeEnvironmentBasicRoot>.Create(g, "LicenseGroupID", () => g.LicenseGroupID.Value, v => ((Obvilin.Service.Shared.ValueHolder)((Obvilin.Service.Shared.IHasValueHolder)g).ValueHolder).GetMutableValue<System.Nullable<System.Guid>>("LicenseGroupID").Update(v)), values);
                    propertyVisitor.VisitStringProperty(currentGroup, g, Obvilin.Service.Shared.BlipData.LensPropString<NodeEnvironmentBasicRoot>.Create(g, "EffectiveAccountWideName", () => g.EffectiveAccountWideName.Value, v => ((Obvilin.Service.Shared.ValueHolder)((Obvilin.Service.Shared.IHasValueHolder)g).ValueHolder).GetMutableValue<string>("EffectiveAccountWideName").Update(v)), values);
                    // The slot is declared Nullable<bool>, so the setter's bool is converted to a
                    // nullable value when written.
                    propertyVisitor.VisitBoolProperty(currentGroup, g, Obvilin.Service.Shared.BlipData.LensPropBool<NodeEnvironmentBasicRoot>.Create(g, "DisableLoopbackConnectionWhenAccountAssociated", () => g.DisableLoopbackConnectionWhenAccountAssociated.Value, v => ((Obvilin.Service.Shared.ValueHolder)((Obvilin.Service.Shared.IHasValueHolder)g).ValueHolder).GetMutableValue<System.Nullable<bool>>("DisableLoopbackConnectionWhenAccountAssociated").Update(v)), values);
                    break;
            }
        }

        public void VisitSpecificProperty(Obvilin.Service.Shared.IHasGroupPath currentGroup, string propertyName, Obvilin.Service.Shared.BlipData.IBlipDataGroupPropertyVisitorDispatcher propertyVisitor, Obvilin.Service.Shared.BlipData.IBlipDataGroupPropertyVisitorDispatcherModelValues values)
        {
            switch (currentGroup)
            {
                case NodeEnvironmentBasicRoot g:
                    // Names are compared exactly and case-sensitively, so "licenseGroupId" matches
                    // no case and nothing is visited. Each case repeats the lens built in
                    // VisitProperties, so a change to one method has to be mirrored in the other.
                    switch (propertyName)
                    {
                        case "ConnectedTags":
                            propertyVisitor.VisitShapeKeyedCollectionProperty(currentGroup, g, Obvilin.Service.Shared.BlipData.LensPropShapeKeyedCollectionIncrementalUpdates<NodeEnvironmentBasicRoot, Obvilin.BlipData.Common.ConnectedTag, System.Guid>.Create(g, "ConnectedTags", ((Obvilin.Service.Shared.ValueHolder)((Obvilin.Service.Shared.IHasValueHolder)g).ValueHolder).GetKeyedCollection<Obvilin.BlipData.Common.ConnectedTag, System.Guid>("ConnectedTags")), values);
                            break;
                        case "LicenseGroupID":
                            propertyVisitor.VisitGuidProperty(currentGroup, g, Obvilin.Service.Shared.BlipData.LensPropGuid<NodeEnvironmentBasicRoot>.Create(g, "LicenseGroupID", () => g.LicenseGroupID.Value, v => ((Obvilin.Service.Shared.ValueHolder)((Obvilin.Service.Shared.IHasValueHolder)g).ValueHolder).GetMutableValue<System.Nullable<System.Guid>>("LicenseGroupID").Update(v)), values);
                            break;
                        case "EffectiveAccountWideName":
                            propertyVisitor.VisitStringProperty(currentGroup, g, Obvilin.Service.Shared.BlipData.LensPropString<NodeEnvironmentBasicRoot>.Create(g, "EffectiveAccountWideName", () => g.EffectiveAccountWideName.Value, v => ((Obvilin.Service.Shared.ValueHolder)((Obvilin.Service.Shared.IHasValueHolder)g).ValueHolder).GetMutableValue<string>("EffectiveAccountWideName").Update(v)), values);
                            break;
                        case "DisableLoopbackConnectionWhenAccountAssociated":
                            propertyVisitor.VisitBoolProperty(currentGroup, g, Obvilin.Service.Shared.BlipData.LensPropBool<NodeEnvironmentBasicRoot>.Create(g, "DisableLoopbackConnectionWhenAccountAssociated", () => g.DisableLoopbackConnectionWhenAccountAssociated.Value, v => ((Obvilin.Service.Shared.ValueHolder)((Obvilin.Service.Shared.IHasValueHolder)g).ValueHolder).GetMutableValue<System.Nullable<bool>>("DisableLoopbackConnectionWhenAccountAssociated").Update(v)), values);
                            break;
                    }
                    break;
            }
        }
    }
}
