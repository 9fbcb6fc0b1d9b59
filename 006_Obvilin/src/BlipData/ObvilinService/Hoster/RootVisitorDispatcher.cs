/*
 * Serves as the top of the dispatcher tree. It maps a Root group to its four top-level groups,
 * each paired with that group's singleton dispatcher. Lookups by full path and full enumeration
 * follow the same pattern as the Basic dispatcher one level down.
 */
using Obvilin.Service.Shared;
using Obvilin.Service.Shared.BlipData;
using System.Collections.Generic;

namespace Obvilin.BlipData.ObvilinService.Hoster
{
    class RootVisitorDispatcher : IBlipDataGroupVisitorDispatcher
    {
        /// <summary>
        /// Only these exact paths match. A deeper path such as "Root.Basic.License" returns null
        /// here and has to be resolved by the dispatcher returned for "Root.Basic".
        /// </summary>
        public (IHasGroupPath group, IBlipDataGroupVisitorDispatcher dispatcher)? FindSubGroup(IHasGroupPath currentGroup, string group)
        {
            if (currentGroup is Root root)
            {
                if (group == "Root.Basic")
                {
                    return (root.Basic, BasicRootVisitorDispatcher.VisitorDispatcher);
                }
                if (group == "Root.Configuration")
                {
                    return (root.Configuration, ConfigurationRootVisitorDispatcher.VisitorDispatcher);
                }
                if (group == "Root.Status")
                {
                    return (root.Status, StatusRootVisitorDispatcher.VisitorDispatcher);
                }
                if (group == "Root.Text")
                {
                    return (root.Text, TextRootVisitorDispatcher.VisitorDispatcher);
                }
            }
            return null;
        }

        /// <summary>
        /// The sequence is produced lazily and is empty for any group that is not a Root. Its
        /// entries must stay in step with FindSubGroup.
        /// </summary>
        public IEnumerable<(IHasGroupPath group, IBlipDataGroupVisitorDispatcher dispatcher)> EnumerateSubGroups(IHasGroupPath currentGroup)
        {
            if (currentGroup is Root root)
            {
                yield return (root.Basic, BasicRootVisitorDispatcher.VisitorDispatcher);
                yield return (root.Configuration, ConfigurationRootVisitorDispatcher.VisitorDispatcher);
                yield return (root.Status, StatusRootVisitorDispatcher.VisitorDispatcher);
                yield return (root.Text, TextRootVisitorDispatcher.VisitorDispatcher);
            }
        }

        /// <summary>
        /// This holds no state, so sharing one instance is enough.
        /// </summary>
        public static RootVisitorDispatcher VisitorDispatcher { get; } = new RootVisitorDispatcher();

        /// <summary>
        /// Root exposes no properties of its own, so this does nothing.
        /// </summary>
        public void VisitProperties(IHasGroupPath currentGroup, IBlipDataGroupPropertyVisitorDispatcher propertyVisitor, IBlipDataGroupPropertyVisitorDispatcherModelValues values)
        {
        }

        /// <summary>
        /// Any property name at the root level is ignored without an error.
        /// </summary>
        public void VisitSpecificProperty(IHasGroupPath currentGroup, string propertyName, IBlipDataGroupPropertyVisitorDispatcher propertyVisitor, IBlipDataGroupPropertyVisitorDispatcherModelValues values)
        {
        }
    }
}
