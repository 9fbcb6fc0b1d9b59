/*
 * Dispatcher for ConfigurationRoot, returned by that class's VisitorDispatcher property. It maps
 * the names Settings and Requirements to the matching child group plus that child's own
 * dispatcher. FindSubGroup answers a single name lookup, and EnumerateSubGroups walks both
 * children in the same order as ConfigurationRoot.EnumerateChildren.
 */
#nullable enable
using System.Collections.Generic;
using Obvilin.Service.Shared.BlipData;

namespace Obvilin.BlipData.ObvilinService.Hoster {
    internal class ConfigurationRootVisitorDispatcher: IBlipDataGroupVisitorDispatcher {
        public ConfigurationRootVisitorDispatcher() {
            // There is no state and no input, so this class can easily be a singleton. In order to make that easier, we provide a static "VisitorDispatcher" property.
        }

        public static ConfigurationRootVisitorDispatcher VisitorDispatcher { get; } = new ConfigurationRootVisitorDispatcher();
        /// <summary>
        /// Lookup is exact and case-sensitive. An unknown or null name, or a group of another type,
        /// returns null instead of throwing, so callers must check the result for null.
        /// </summary>
        public (IBlipDataGroup group, IBlipDataGroupVisitorDispatcher visitorDispatcher)? FindSubGroup(IBlipDataGroup currentGroup, string group) {
            if(currentGroup is ConfigurationRoot configurationRoot) {
                if(group == "Settings") return (configurationRoot.Settings, SettingsConfigurationRootVisitorDispatcher.VisitorDispatcher);
                if(group == "Requirements") return (configurationRoot.Requirements, RequirementsConfigurationRootVisitorDispatcher.VisitorDispatcher);

            }

            return null;
        }

        /// <summary>
        /// Lazy iterator that yields nothing when the group is not a ConfigurationRoot.
        /// </summary>
        public IEnumerable<(IBlipDataGroup group, IBlipDataGroupVisitorDispatcher visitorDispatcher)> EnumerateSubGroups(IBlipDataGroup currentGroup) {
            if(currentGroup is ConfigurationRoot configurationRoot) {
                yield return (configurationRoot.Settings, SettingsConfigurationRootVisitorDispatcher.VisitorDispatcher);
                yield return (configurationRoot.Requirements, RequirementsConfigurationRootVisitorDispatcher.VisitorDispatcher);

            }
        }

        /// <summary>
        /// No properties of this group are visited here. The method returns without touching
        /// propertyVisitor or values.
        /// </summary>
        public void VisitProperties(IBlipDataGroup currentGroup, IBlipDataGroupPropertyVisitorDispatcher propertyVisitor, IBlipDataGroupPropertyVisitorDispatcherModelValues? values) {
        }

        public void VisitSpecificProperty(IBlipDataGroup currentGroup, string propertyName, IBlipDataGroupPropertyVisitorDispatcher propertyVisitor, IBlipDataGroupPropertyVisitorDispatcherModelValues? values) {
        }
    }
}
