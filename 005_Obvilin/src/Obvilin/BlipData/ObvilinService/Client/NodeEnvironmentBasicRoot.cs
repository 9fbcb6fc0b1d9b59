/*
 * Defines the NodeEnvironmentBasicRoot data group and the dispatcher that exposes its scalar
 * fields to a property visitor. The root holds three nullable observable fields and a Guid-keyed
 * collection of ConnectedTag entries. It reports its property and group names through StringTable
 * lookups, and reports the collection's entry type through KeyedEntryTypesEnumerator. Its
 * VisitorDispatcher property returns the shared dispatcher, which wraps each scalar field in a
 * typed lens of getter and setter closures and hands it to the visitor method for that type. The
 * dispatcher reports no sub-groups and acts only on a NodeEnvironmentBasicRoot.
 */
using Newtonsoft.Json;
using Obvilin.BlipData.Common;
using Obvilin.HT.BlipData.SchemaTransformer;
using Obvilin.Service.Shared.BlipData;
using System.Collections.Generic;
using Obvilin.HT.Misc;
using System;
using Obvilin.HT.BlipTransform;

namespace Obvilin.BlipData.ObvilinService.Client
{
    /// <summary>
    /// Stateless; every NodeEnvironmentBasicRoot shares the single instance held in
    /// VisitorDispatcher.
    /// </summary>
    internal class NodeEnvironmentBasicRootVisitorDispatcher : IBlipDataGroupVisitorDispatcher
    {
        public static NodeEnvironmentBasicRootVisitorDispatcher VisitorDispatcher { get; } = new NodeEnvironmentBasicRootVisitorDispatcher();

        /// <summary>
        /// Returns null for any group name, so no named child group is reachable through this
        /// dispatcher.
        /// </summary>
        public (IBlipDataGroup group, IBlipDataGroupVisitorDispatcher dispatcher)? FindSubGroup(IBlipDataGroup currentGroup, String group)
        {

            return null;
        }

        /// <summary>
        /// The type check has an empty body, so this yields nothing for any input.
        /// </summary>
        public IEnumerable<(IBlipDataGroup group, IBlipDataGroupVisitorDispatcher dispatcher)> EnumerateSubGroups(IBlipDataGroup currentGroup)
        {
            if (currentGroup is NodeEnvironmentBasicRoot castedGroup)
            {
            }
            yield break;
        }

        /// <summary>
        /// Visits three fields in order: LicenseGroupID as a Guid, EffectiveAccountWideName as a
        /// string and DisableLoopbackConnectionWhenAccountAssociated as a bool. ConnectedTags is
        /// not passed to the visitor, and values goes unchanged to each call.
        /// </summary>
        public void VisitProperties(IBlipDataGroup currentGroup, IBlipDataGroupPropertyVisitorDispatcher propertyVisitor, IBlipDataGroupPropertyVisitorDispatcherModelValues? values)
        {
            if (currentGroup is NodeEnvironmentBasicRoot castedGroup)
            {
                // The getter and setter close over castedGroup, so the lens reads and writes this
                // instance's observable through GetValue and SetValue.
                propertyVisitor.VisitGuidProperty(currentGroup, castedGroup, LensPropGuid<NodeEnvironmentBasicRoot>.Create(castedGroup, nameof(NodeEnvironmentBasicRoot.LicenseGroupID), () => castedGroup.LicenseGroupID.GetValue(), v => castedGroup.LicenseGroupID.SetValue(v)), values);
                propertyVisitor.VisitStringProperty(currentGroup, castedGroup, LensPropString<NodeEnvironmentBasicRoot>.Create(castedGroup, nameof(NodeEnvironmentBasicRoot.EffectiveAccountWideName), () => castedGroup.EffectiveAccountWideName.GetValue(), v => castedGroup.EffectiveAccountWideName.SetValue(v)), values);
                propertyVisitor.VisitBoolProperty(currentGroup, castedGroup, LensPropBool<NodeEnvironmentBasicRoot>.Create(castedGroup, nameof(NodeEnvironmentBasicRoot.DisableLoopbackConnectionWhenAccountAssociated), () => castedGroup.DisableLoopbackConnectionWhenAccountAssociated.GetValue(), v => castedGroup.DisableLoopbackConnectionWhenAccountAssociated.SetValue(v)), values);
            }
        }

        /// <summary>
        /// Matches the name with case-sensitive equality. An unknown name, or a group of another
        /// type, returns without visiting anything.
        /// </summary>
        public void VisitSpecificProperty(IBlipDataGroup currentGroup, String propertyName, IBlipDataGroupPropertyVisitorDispatcher propertyVisitor, IBlipDataGroupPropertyVisitorDispatcherModelValues? values)
        {
            if (currentGroup is NodeEnvironmentBasicRoot castedGroup)
            {
                if (propertyName == nameof(NodeEnvironmentBasicRoot.LicenseGroupID))
                {
                    propertyVisitor.VisitGuidProperty(currentGroup, castedGroup, LensPropGuid<NodeEnvironmentBasicRoot>.Create(castedGroup, nameof(NodeEnvironmentBasicRoot.LicenseGroupID), () => castedGroup.LicenseGroupID.GetValue(), v => castedGroup.LicenseGroupID.SetValue(v)), values);
                }
                else if (propertyName == nameof(NodeEnvironmentBasicRoot.EffectiveAccountWideName))
                {
                    propertyVisitor.VisitStringProperty(currentGroup, castedGroup, LensPropString<NodeEnvironmentBasicRoot>.Create(castedGroup, nameof(NodeEnvironmentBasicRoot.EffectiveAccountWideName), () => castedGroup.EffectiveAccountWideName.GetValue(), v => castedGroup.EffectiveAccountWideName.SetValue(v)), values);
                }
                else if (propertyName == nameof(NodeEnvironmentBasicRoot.DisableLoopbackConnectionWhenAccountAssociated))
                {
                    propertyVisitor.VisitBoolProperty(currentGroup, castedGroup, LensPropBool<NodeEnvironmentBasicRoot>.Create(castedGroup, nameof(NodeEnvironmentBasicRoot.DisableLoopbackConnectionWhenAccountAssociated), () => castedGroup.DisableLoopbackConnectionWhenAccountAssociated.GetValue(), v => castedGroup.DisableLoopbackConnectionWhenAccountAssociated.SetValue(v)), values);
                }
            }
        }
    }

    /// <summary>
    /// Serves as both a group and a root; it is not a data block and owns no property blocks.
    /// </summary>
    public class NodeEnvironmentBasicRoot : IBlipDataGroup, IBlipDataRoot
    {
        /// <summary>
        /// This has an initialiser, so a fresh instance made through the parameterless
        /// constructor by CreateBlockPropertiesInstance starts with an empty collection.
        /// </summary>
        public BlipClientKeyedCollection<ConnectedTag, Guid> ConnectedTags { get; } = new BlipClientKeyedCollection<ConnectedTag, Guid>();

        /// <summary>
        /// The Guid? type lets the field hold no value as well as a Guid, and the dispatcher
        /// exposes it through VisitGuidProperty.
        /// </summary>
        public StateObservable<Guid?> LicenseGroupID { get; } = new StateObservable<Guid?>();

        public StateObservable<string?> EffectiveAccountWideName { get; } = new StateObservable<string?>();

        public StateObservable<bool?> DisableLoopbackConnectionWhenAccountAssociated { get; } = new StateObservable<bool?>();

        /// <summary>
        /// Yields four names read from StringTable by fixed integer keys, in the same order on
        /// every enumeration.
        /// </summary>
        IEnumerable<String> IBlipDataGroup.PropertiesEnumerator()
        {
            yield return StringTable.GetPropertyName(-1584586696);
            yield return StringTable.GetPropertyName(-1584582393);
            yield return StringTable.GetPropertyName(-1584586748);
            yield return StringTable.GetPropertyName(-1584585755);
            yield break;
        }

        /// <summary>
        /// Yields the same four StringTable lookups, in the same order, as PropertiesEnumerator.
        /// </summary>
        IEnumerable<String> IBlipDataGroup.GroupsEnumerator()
        {
            yield return StringTable.GetPropertyName(-1584586696);
            yield return StringTable.GetPropertyName(-1584582393);
            yield return StringTable.GetPropertyName(-1584586748);
            yield return StringTable.GetPropertyName(-1584585755);
            yield break;
        }

        /// <summary>
        /// Yields nothing, because the root has no property blocks.
        /// </summary>
        IEnumerable<IBlipDataGroup> IBlipDataGroup.PropertyBlocksEnumerator()
        {
            yield break;
        }

        /// <summary>
        /// Reports ConnectedTag as the only keyed entry type, which matches the element type of
        /// ConnectedTags.
        /// </summary>
        IEnumerable<Type> IBlipDataGroup.KeyedEntryTypesEnumerator()
        {
            yield return typeof(ConnectedTag);
            yield break;
        }

        /// <summary>
        /// Returns a separate new instance; each field initialiser creates new objects, so nothing
        /// from this instance is shared or copied into it.
        /// </summary>
        IBlipDataGroup IBlipDataGroup.CreateBlockPropertiesInstance()
        {
            return new NodeEnvironmentBasicRoot();
        }

        bool IBlipDataGroup.IsDataBlock => false;

        /// <summary>
        /// Returns the same shared dispatcher on every read, never one per instance.
        /// </summary>
        public IBlipDataGroupVisitorDispatcher VisitorDispatcher { get => NodeEnvironmentBasicRootVisitorDispatcher.VisitorDispatcher; }
    }
}
