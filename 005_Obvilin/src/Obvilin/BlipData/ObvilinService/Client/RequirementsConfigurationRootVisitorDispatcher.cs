/*
 * Provides one shared dispatcher for RequirementsConfigurationRoot that reports no nested groups.
 * Enumeration yields nothing, and lookup returns null whatever group or name is given.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Obvilin.Service.Shared.BlipData;

#nullable enable

namespace Obvilin.BlipData.ObvilinService.Client
{
    internal class RequirementsConfigurationRootVisitorDispatcher : IBlipDataGroupVisitorDispatcher
    {
        /// <summary>
        /// Created once, the first time the type is used, and holds no state, so all
        /// RequirementsConfigurationRoot instances can share it.
        /// </summary>
        public static RequirementsConfigurationRootVisitorDispatcher VisitorDispatcher { get; } = new RequirementsConfigurationRootVisitorDispatcher();

        public IEnumerable<(IBlipDataGroup, IBlipDataGroupVisitorDispatcher)> EnumerateSubGroups(IBlipDataGroup currentGroup)
        {
            yield break;
        }

        /// <summary>
        /// Returns null for every name, because this root has no sub-groups.
        /// </summary>
        public (IBlipDataGroup, IBlipDataGroupVisitorDispatcher)? FindSubGroup(IBlipDataGroup currentGroup, String group)
        {
            return null;
        }
    }
}
