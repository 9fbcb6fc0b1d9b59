/*
 * Routes a visitor from a ConfigurationRoot to its two child groups, Settings and Requirements,
 * pairing each with the dispatcher used for that child. FindSubGroup resolves one child from a
 * name taken from the string table, while EnumerateSubGroups yields both children. Either one
 * returns nothing when the current group is not a ConfigurationRoot. The dispatcher has no
 * instance fields, so one shared instance serves every caller.
 */
using System.Collections.Generic;
using Obvilin.Service.Shared.BlipData;
#nullable enable

namespace Obvilin.BlipData.ObvilinService.Client
{
    internal class ConfigurationRootVisitorDispatcher : IBlipDataGroupVisitorDispatcher
    {
        public static ConfigurationRootVisitorDispatcher VisitorDispatcher { get; } = new ConfigurationRootVisitorDispatcher();

        /// <summary>
        /// Names are compared with ordinal string equality. An unknown name, or a group that is not
        /// a ConfigurationRoot, gives null rather than an exception.
        /// </summary>
        public (IBlipDataGroup Group, IBlipDataGroupVisitorDispatcher VisitFilter)? FindSubGroup(IBlipDataGroup currentGroup, string group)
        {
            if (currentGroup is ConfigurationRoot root)
            {
                if (group == StringTable.GetPropertyName(-1584583073))
                {
                    return (root.Settings, SettingsConfigurationRootVisitorDispatcher.VisitorDispatcher);
                }
                if (group == StringTable.GetPropertyName(-1584583111))
                {
                    return (root.Requirements, RequirementsConfigurationRootVisitorDispatcher.VisitorDispatcher);
                }
            }
            return null;
        }

        public IEnumerable<(IBlipDataGroup Group, IBlipDataGroupVisitorDispatcher VisitFilter)> EnumerateSubGroups(IBlipDataGroup currentGroup)
        {
            if (currentGroup is ConfigurationRoot root)
            {
                // Settings is always yielded before Requirements, so any caller that walks the
                // children sees them in this order.
                yield return (root.Settings, SettingsConfigurationRootVisitorDispatcher.VisitorDispatcher);
                yield return (root.Requirements, RequirementsConfigurationRootVisitorDispatcher.VisitorDispatcher);
            }
        }

        public void VisitProperties(IBlipDataGroup currentGroup, IBlipDataGroupPropertyVisitorDispatcher propertyVisitor, IBlipDataGroupPropertyVisitorDispatcherModelValues? values)
        {
        }

        public void VisitSpecificProperty(IBlipDataGroup currentGroup, string propertyName, IBlipDataGroupPropertyVisitorDispatcher propertyVisitor, IBlipDataGroupPropertyVisitorDispatcherModelValues? values)
        {
        }
    }
}
