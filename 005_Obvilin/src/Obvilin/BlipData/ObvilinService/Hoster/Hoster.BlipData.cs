/*
 * Connects two groups of properties to a visitor through dispatcher classes: one for
 * ReloadInfoStatusRoot, and one for RequirementsConfigurationRoot, which is defined here as well.
 * Each dispatcher first checks the group's runtime type. It then passes each property to the
 * property visitor inside a lens, which reads the property's current Value and writes changes back
 * through Update. Neither group reports subgroups, so navigation ends at these roots. Each
 * dispatcher is stateless and is shared through a static singleton.
 */
using System;
using System.Collections.Generic;
using Obvilin.Service.Shared.BlipData;
using PropModelValues = Obvilin.Service.Shared.BlipData.IBlipDataGroupPropertyVisitorDispatcherModelValues;
using Obvilin.BlipData.Common;

namespace Obvilin.BlipData.ObvilinService.Hoster
{
    /// <summary>
    /// Acts only on ReloadInfoStatusRoot; for any other group type every method does nothing,
    /// returns null or yields nothing.
    /// </summary>
    internal class ReloadInfoStatusRootVisitorDispatcher : IBlipDataGroupVisitorDispatcher
    {
        public ReloadInfoStatusRootVisitorDispatcher() { }
        /// <summary>
        /// The constructor keeps no state, so this one instance can serve every
        /// ReloadInfoStatusRoot.
        /// </summary>
        public static ReloadInfoStatusRootVisitorDispatcher VisitorDispatcher { get; } = new ReloadInfoStatusRootVisitorDispatcher();

        /// <summary>
        /// Returns null for every name, even when the group is a ReloadInfoStatusRoot, because the
        /// matched branch is empty; callers must read null as "no such subgroup".
        /// </summary>
        public (IBlipDataGroup, IBlipDataGroupVisitorDispatcher)? FindSubGroup(IBlipDataGroup currentGroup, string group)
        {
            if (currentGroup is ReloadInfoStatusRoot root){
            }
            return null;
        }

        /// <summary>
        /// Yields no items for any group, so a walk over subgroups stops here.
        /// </summary>
        public IEnumerable<(IBlipDataGroup, IBlipDataGroupVisitorDispatcher)> EnumerateSubGroups(IBlipDataGroup currentGroup)
        {
            if (currentGroup is ReloadInfoStatusRoot root){
            }
            yield break;
        }

        /// <summary>
        /// Visits RulesReloadInfos first, then IsRuleMatchingOrIPActorBusy. Each lens captures root
        /// and reads Value only when called, so the visitor sees current data and its writes reach
        /// the live group through Update.
        /// </summary>
        public void VisitProperties(IBlipDataGroup currentGroup, IBlipDataGroupPropertyVisitorDispatcher propertyVisitor, PropModelValues values)
        {
            if (currentGroup is ReloadInfoStatusRoot root){
                // The collection holds RulesReloadInfo items keyed by Guid; the three type
                // arguments must match both the lens and the visitor call.
                propertyVisitor.VisitShapeKeyedCollectionProperty<ReloadInfoStatusRoot, RulesReloadInfo, Guid>(currentGroup, root, LensPropShapeKeyedCollection<ReloadInfoStatusRoot, RulesReloadInfo, Guid>.Create(root, nameof(root.RulesReloadInfos), () => root.RulesReloadInfos.Value, v => root.RulesReloadInfos.Update(v)), values);
                propertyVisitor.VisitBoolProperty(currentGroup, root, LensPropBool<ReloadInfoStatusRoot>.Create(root, nameof(root.IsRuleMatchingOrIPActorBusy), () => root.IsRuleMatchingOrIPActorBusy.Value, v => root.IsRuleMatchingOrIPActorBusy.Update(v)), values);
            }
        }

        /// <summary>
        /// Matches propertyName exactly against the nameof values, so the match is case-sensitive.
        /// For example, "IsRuleMatchingOrIPActorBusy" reaches only the bool visitor, while an
        /// unknown name or another group type returns without any visit.
        /// </summary>
        public void VisitSpecificProperty(IBlipDataGroup currentGroup, string propertyName, IBlipDataGroupPropertyVisitorDispatcher propertyVisitor, PropModelValues values)
        {
            if (currentGroup is ReloadInfoStatusRoot root){
                if(propertyName == nameof(root.RulesReloadInfos)){
                    propertyVisitor.VisitShapeKeyedCollectionProperty<ReloadInfoStatusRoot, RulesReloadInfo, Guid>(currentGroup, root, LensPropShapeKeyedCollection<ReloadInfoStatusRoot, RulesReloadInfo, Guid>.Create(root, nameof(root.RulesReloadInfos), () => root.RulesReloadInfos.Value, v => root.RulesReloadInfos.Update(v)), values);
                    // Returning here ensures that at most one property is visited for each call.
                    return;
                }
                if(propertyName == nameof(root.IsRuleMatchingOrIPActorBusy)){
                    propertyVisitor.VisitBoolProperty(currentGroup, root, LensPropBool<ReloadInfoStatusRoot>.Create(root, nameof(root.IsRuleMatchingOrIPActorBusy), () => root.IsRuleMatchingOrIPActorBusy.Value, v => root.IsRuleMatchingOrIPActorBusy.Update(v)), values);
                    return;
                }
            }
        }
    }

    /// <summary>
    /// A group holding two capability collections, each keyed by a string.
    /// </summary>
    public class RequirementsConfigurationRoot : IBlipDataGroup
    {
        /// <summary>
        /// Lists the same two names, in the same order, as RequiredProperties. A new property must
        /// be added here, there, in RequiredReflectableTypes and in both visit methods of the
        /// dispatcher.
        /// </summary>
        IEnumerable<string> IBlipDataGroup.ChildPropertyNames()
        {
            yield return nameof(RequiredCapabilities);
            yield return nameof(AdditionalCapabilities);
        }

        IEnumerable<string> IBlipDataGroup.RequiredProperties()
        {
            yield return nameof(RequiredCapabilities);
            yield return nameof(AdditionalCapabilities);
        }

        /// <summary>
        /// Every instance uses the shared dispatcher singleton declared below.
        /// </summary>
        public IBlipDataGroupVisitorDispatcher VisitorDispatcher => RequirementsConfigurationRootVisitorDispatcher.VisitorDispatcher;

        public BlipHostedKeyedCollection<RequiredCapability, string> RequiredCapabilities { get; }
        public BlipHostedKeyedCollection<AdditionalCapability, string> AdditionalCapabilities { get; }

        // there are no nested members here...
        IEnumerable<IBlipDataGroup> IBlipDataGroup.NestedItems() => Array.Empty<IBlipDataGroup>();

        /// <summary>
        /// Returns the item types of the two collections, in the same order as the property names.
        /// </summary>
        IEnumerable<Type> IBlipDataGroup.RequiredReflectableTypes()
        {
            yield return typeof(RequiredCapability);
            yield return typeof(AdditionalCapability);
        }

        /// <summary>
        /// Builds a fresh group with the parameterless constructor.
        /// </summary>
        IBlipDataGroup IBlipDataGroup.CreateEmpty() => new RequirementsConfigurationRoot();

        /// <summary>
        /// Always reports false for this flag.
        /// </summary>
        bool IBlipDataGroup.isIBlipDataGroupParentIBlipDataGroupWritable => false;
    }

    /// <summary>
    /// Follows the same pattern as the dispatcher above, but for RequirementsConfigurationRoot and
    /// its two string-keyed collections.
    /// </summary>
    internal class RequirementsConfigurationRootVisitorDispatcher : IBlipDataGroupVisitorDispatcher
    {
        public RequirementsConfigurationRootVisitorDispatcher() { }
        public static RequirementsConfigurationRootVisitorDispatcher VisitorDispatcher { get; } = new RequirementsConfigurationRootVisitorDispatcher();

        public (IBlipDataGroup, IBlipDataGroupVisitorDispatcher)? FindSubGroup(IBlipDataGroup currentGroup, string group)
        {
            if (currentGroup is RequirementsConfigurationRoot root){
            }
            return null;
        }

        public IEnumerable<(IBlipDataGroup, IBlipDataGroupVisitorDispatcher)> EnumerateSubGroups(IBlipDataGroup currentGroup)
        {
            if (currentGroup is RequirementsConfigurationRoot root){
            }
            yield break;
        }

        /// <summary>
        /// Visits RequiredCapabilities and then AdditionalCapabilities, the same order that
        /// ChildPropertyNames gives.
        /// </summary>
        public void VisitProperties(IBlipDataGroup currentGroup, IBlipDataGroupPropertyVisitorDispatcher propertyVisitor, PropModelValues values)
        {
            if (currentGroup is RequirementsConfigurationRoot root){
                propertyVisitor.VisitShapeKeyedCollectionProperty<RequirementsConfigurationRoot, RequiredCapability, string>(currentGroup, root, LensPropShapeKeyedCollection<RequirementsConfigurationRoot, RequiredCapability, string>.Create(root, nameof(root.RequiredCapabilities), () => root.RequiredCapabilities.Value, v => root.RequiredCapabilities.Update(v)), values);
                propertyVisitor.VisitShapeKeyedCollectionProperty<RequirementsConfigurationRoot, AdditionalCapability, string>(currentGroup, root, LensPropShapeKeyedCollection<RequirementsConfigurationRoot, AdditionalCapability, string>.Create(root, nameof(root.AdditionalCapabilities), () => root.AdditionalCapabilities.Value, v => root.AdditionalCapabilities.Update(v)), values);
            }
        }

        /// <summary>
        /// Visits one collection chosen by its exact name; any other name, or any other group type,
        /// leads to no call.
        /// </summary>
        public void VisitSpecificProperty(IBlipDataGroup currentGroup, string propertyName, IBlipDataGroupPropertyVisitorDispatcher propertyVisitor, PropModelValues values)
        {
            if (currentGroup is RequirementsConfigurationRoot root){
                if(propertyName == nameof(root.RequiredCapabilities)){
                    propertyVisitor.VisitShapeKeyedCollectionProperty<RequirementsConfigurationRoot, RequiredCapability, string>(currentGroup, root, LensPropShapeKeyedCollection<RequirementsConfigurationRoot, RequiredCapability, string>.Create(root, nameof(root.RequiredCapabilities), () => root.RequiredCapabilities.Value, v => root.RequiredCapabilities.Update(v)), values);
                    return;
                }
                if(propertyName == nameof(root.AdditionalCapabilities)){
                    propertyVisitor.VisitShapeKeyedCollectionProperty<RequirementsConfigurationRoot, AdditionalCapability, string>(currentGroup, root, LensPropShapeKeyedCollection<RequirementsConfigurationRoot, AdditionalCapability, string>.Create(root, nameof(root.AdditionalCapabilities), () => root.AdditionalCapabilities.Value, v => root.AdditionalCapabilities.Update(v)), values);
                    // Returning here ends the call after the second match, so no later checks run.
                    return;
                }
            }
        }
    }
}
