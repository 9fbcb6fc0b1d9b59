/*
 * Routes a ConfigurationRoot group to its two child groups, Settings and Requirements, pairing
 * each child with the singleton dispatcher for that child's type so a traversal can keep
 * descending. A caller can look up one child by its full path string or enumerate both. The group
 * contributes no properties of its own, so both property-visit methods leave the visitor
 * untouched.
 */
using Obvilin.Service.Shared;
using Obvilin.Service.Shared.BlipData;
using System.Collections.Generic;

namespace Obvilin.BlipData.ObvilinService.Hoster {
	internal class ConfigurationRootVisitorDispatcher : IBlipDataGroupVisitorDispatcher {
		public static ConfigurationRootVisitorDispatcher VisitorDispatcher { get; } = new ConfigurationRootVisitorDispatcher();
		public (IHasGroupPath group, IBlipDataGroupVisitorDispatcher dispatcher)? FindSubGroup(IHasGroupPath currentGroup, string group) {
			if(currentGroup is ConfigurationRoot castCurrentGroup) {
				// The match is on the full dotted path, not the bare child name, and uses C#'s
				// ordinal, case-sensitive string equality, so "root.configuration.settings" finds
				// nothing.
				if(group == "Root.Configuration.Settings") {
					return (castCurrentGroup.Settings, SettingsConfigurationRootVisitorDispatcher.VisitorDispatcher);
				}
				if(group == "Root.Configuration.Requirements") {
					return (castCurrentGroup.Requirements, RequirementsConfigurationRootVisitorDispatcher.VisitorDispatcher);
				}
			}
			// Reached for an unknown path, a null path or a group that is not a ConfigurationRoot.
			return null;
		}
		public IEnumerable<(IHasGroupPath group, IBlipDataGroupVisitorDispatcher dispatcher)> EnumerateSubGroups(IHasGroupPath currentGroup) {
			if(currentGroup is ConfigurationRoot castCurrentGroup) {
				// Settings is yielded before Requirements, and callers see children in this order.
				yield return (castCurrentGroup.Settings, SettingsConfigurationRootVisitorDispatcher.VisitorDispatcher);
				yield return (castCurrentGroup.Requirements, RequirementsConfigurationRootVisitorDispatcher.VisitorDispatcher);
			}
		}
		public void VisitProperties(IHasGroupPath currentGroup, IBlipDataGroupPropertyVisitorDispatcher propertyVisitor, IBlipDataGroupPropertyVisitorDispatcherModelValues values) {
			if(currentGroup is ConfigurationRoot castCurrentGroup) {
			}
		}
		public void VisitSpecificProperty(IHasGroupPath currentGroup, string propertyName, IBlipDataGroupPropertyVisitorDispatcher propertyVisitor, IBlipDataGroupPropertyVisitorDispatcherModelValues values) {
			if(currentGroup is ConfigurationRoot castCurrentGroup) {
			}
		}
	}
}
