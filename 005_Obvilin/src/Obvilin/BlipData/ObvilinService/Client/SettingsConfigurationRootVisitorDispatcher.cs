/*
 * Supplies the visitor dispatcher for the settings root group, which has no sub-groups, so lookup
 * by name finds nothing and enumeration yields nothing.
 */
using System.Collections.Generic;
using Obvilin.BlipData.Common;
using Obvilin.Service.Shared.BlipData;

namespace Obvilin.BlipData.ObvilinService.Client
{
    internal class SettingsConfigurationRootVisitorDispatcher : IBlipDataGroupVisitorDispatcher
    {
        public SettingsConfigurationRootVisitorDispatcher() { }

        /// <summary>
        /// The shared instance that every SettingsConfigurationRoot returns.
        /// </summary>
        public static SettingsConfigurationRootVisitorDispatcher VisitorDispatcher { get; } = new SettingsConfigurationRootVisitorDispatcher();

        public (IBlipDataGroup subGroup, IBlipDataGroupVisitorDispatcher dispatcher)? FindSubGroup(IBlipDataGroup currentGroup, string group)
        {
            // Returns null for any name, because the root has no sub-groups.
            return null;
        }

        public IEnumerable<(IBlipDataGroup subGroup, IBlipDataGroupVisitorDispatcher dispatcher)> EnumerateSubGroups(IBlipDataGroup currentGroup)
        {
            var data = currentGroup as SettingsConfigurationRoot;
            
            // Yields an empty sequence for any group passed in.
            yield break;
        }
    }
}
