/*
 * Lets a generic visitor walk a RequirementsConfigurationRoot group. The group reports no
 * sub-groups and exposes two string-keyed collections, RequiredCapabilities and
 * AdditionalCapabilities. Each collection is wrapped in a lens: its getter reads the collection's
 * Value and its setter passes the new collection to Update. This lets the visitor read and write
 * the group without knowing its concrete type. Every method ignores a group of any other type.
 */
namespace Obvilin.BlipData.ObvilinService.Hoster
{
    using Obvilin.BlipData.Common;
    using Obvilin.Service.Shared;
    using Obvilin.Service.Shared.BlipData;
    using System.Collections.Generic;

    internal class RequirementsConfigurationRootVisitorDispatcher : IBlipDataGroupVisitorDispatcher
    {
        /// <summary>
        /// Shared single instance; the class has no fields, so callers can reuse this one object
        /// freely.
        /// </summary>
        public static RequirementsConfigurationRootVisitorDispatcher VisitorDispatcher { get; } = new RequirementsConfigurationRootVisitorDispatcher();

        /// <summary>
        /// Returns null for every group name and every group type, since this group has no
        /// sub-groups to resolve.
        /// </summary>
        public (IHasGroupPath group, IBlipDataGroupVisitorDispatcher dispatcher)? FindSubGroup(IHasGroupPath currentGroup, string group)
        {
            if (currentGroup is RequirementsConfigurationRoot typedGroup)
            {
            }

            return null;
        }

        /// <summary>
        /// Yields nothing whatever group is passed, so a walk over the tree stops at this group.
        /// </summary>
        public IEnumerable<(IHasGroupPath group, IBlipDataGroupVisitorDispatcher dispatcher)> EnumerateSubGroups(IHasGroupPath currentGroup)
        {
            if (currentGroup is RequirementsConfigurationRoot typedGroup)
            {
            }

            yield break;
        }

        /// <summary>
        /// Visits both collections in a fixed order, RequiredCapabilities first, and does nothing
        /// unless currentGroup is a RequirementsConfigurationRoot.
        /// </summary>
        public void VisitProperties(IHasGroupPath currentGroup, IBlipDataGroupPropertyVisitorDispatcher propertyVisitor, IBlipDataGroupPropertyVisitorDispatcherModelValues values)
        {
            if (currentGroup is RequirementsConfigurationRoot typedGroup)
            {
                // The lambdas capture typedGroup, so each read fetches Value when the lens calls
                // it and each write goes through Update on this same group.
                propertyVisitor.VisitShapeKeyedCollectionProperty<RequirementsConfigurationRoot, RequiredCapability, string>(currentGroup, typedGroup, LensPropShapeKeyedCollection<RequirementsConfigurationRoot, RequiredCapability, string>.Create(typedGroup, "RequiredCapabilities", () => typedGroup.RequiredCapabilities.Value, v => typedGroup.RequiredCapabilities.Update(v)), values);
                propertyVisitor.VisitShapeKeyedCollectionProperty<RequirementsConfigurationRoot, AdditionalCapability, string>(currentGroup, typedGroup, LensPropShapeKeyedCollection<RequirementsConfigurationRoot, AdditionalCapability, string>.Create(typedGroup, "AdditionalCapabilities", () => typedGroup.AdditionalCapabilities.Value, v => typedGroup.AdditionalCapabilities.Update(v)), values);
            }
        }

        /// <summary>
        /// Matches the property name exactly and case-sensitively; for example
        /// "requiredCapabilities" matches neither branch, and nothing is visited.
        /// </summary>
        public void VisitSpecificProperty(IHasGroupPath currentGroup, string propertyName, IBlipDataGroupPropertyVisitorDispatcher propertyVisitor, IBlipDataGroupPropertyVisitorDispatcherModelValues values)
        {
            if (currentGroup is RequirementsConfigurationRoot typedGroup)
            {
                if (propertyName == "RequiredCapabilities")
                {
                    propertyVisitor.VisitShapeKeyedCollectionProperty<RequirementsConfigurationRoot, RequiredCapability, string>(currentGroup, typedGroup, LensPropShapeKeyedCollection<RequirementsConfigurationRoot, RequiredCapability, string>.Create(typedGroup, "RequiredCapabilities", () => typedGroup.RequiredCapabilities.Value, v => typedGroup.RequiredCapabilities.Update(v)), values);
                    // Returning after a match means at most one property is visited per call.
                    return;
                }
                if (propertyName == "AdditionalCapabilities")
                {
                    propertyVisitor.VisitShapeKeyedCollectionProperty<RequirementsConfigurationRoot, AdditionalCapability, string>(currentGroup, typedGroup, LensPropShapeKeyedCollection<RequirementsConfigurationRoot, AdditionalCapability, string>.Create(typedGroup, "AdditionalCapabilities", () => typedGroup.AdditionalCapabilities.Value, v => typedGroup.AdditionalCapabilities.Update(v)), values);
                    return;
                }
            }
        }
    }
}
