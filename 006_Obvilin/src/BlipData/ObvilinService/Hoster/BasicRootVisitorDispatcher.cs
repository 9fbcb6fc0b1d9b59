/*
 * Routes a BasicRoot group to its child groups by pairing each child object with the shared
 * dispatcher instance for that child's type. FindSubGroup resolves one full dotted path to such a
 * pair, and EnumerateSubGroups yields every pair, so a caller can descend into a single named
 * group or walk all of them. Both methods act only when the current group is a BasicRoot.
 */
using Obvilin.Service.Shared;
using Obvilin.Service.Shared.BlipData;
using System;
using System.Collections.Generic;

namespace Obvilin.BlipData.ObvilinService.Hoster
{
    /// <summary>
    /// Dispatcher for the Basic group: it only routes to its seven sub-groups and visits no
    /// properties itself.
    /// </summary>
    class BasicRootVisitorDispatcher : IBlipDataGroupVisitorDispatcher
    {
        /// <summary>
        /// The match is exact, case-sensitive equality on the full path, so "Root.Basic.License"
        /// matches but "License" or "root.basic.license" does not. An unknown path, a null name or
        /// a group that is not a BasicRoot returns null rather than throwing.
        /// </summary>
        public (IHasGroupPath group, IBlipDataGroupVisitorDispatcher dispatcher)? FindSubGroup(IHasGroupPath currentGroup, string group)
        {
            // A null currentGroup fails this type test as well, so it ends at the null return
            // below.
            if (currentGroup is BasicRoot root)
            {
                if (group == "Root.Basic.Environment")
                {
                    return (root.Environment, EnvironmentBasicRootVisitorDispatcher.VisitorDispatcher);
                }
                if (group == "Root.Basic.Application")
                {
                    return (root.Application, ApplicationBasicRootVisitorDispatcher.VisitorDispatcher);
                }
                if (group == "Root.Basic.Operations")
                {
                    return (root.Operations, OperationsBasicRootVisitorDispatcher.VisitorDispatcher);
                }
                if (group == "Root.Basic.License")
                {
                    return (root.License, LicenseBasicRootVisitorDispatcher.VisitorDispatcher);
                }
                if (group == "Root.Basic.NodeIdentity")
                {
                    return (root.NodeIdentity, NodeIdentityBasicRootVisitorDispatcher.VisitorDispatcher);
                }
                if (group == "Root.Basic.NodeEnvironment")
                {
                    return (root.NodeEnvironment, NodeEnvironmentBasicRootVisitorDispatcher.VisitorDispatcher);
                }
                if (group == "Root.Basic.NodeIdentityExtraInformation")
                {
                    return (root.NodeIdentityExtraInformation, NodeIdentityExtraInformationBasicRootVisitorDispatcher.VisitorDispatcher);
                }
            }
            return null;
        }

        public IEnumerable<(IHasGroupPath group, IBlipDataGroupVisitorDispatcher dispatcher)> EnumerateSubGroups(IHasGroupPath currentGroup)
        {
            // Because this is an iterator, nothing runs until the result is enumerated, and a
            // group that is not a BasicRoot gives an empty sequence. These entries mirror the
            // checks in FindSubGroup, so a new sub-group must be added to both methods or it is
            // findable but not enumerated, or the reverse.
            if (currentGroup is BasicRoot root)
            {
                yield return (root.Environment, EnvironmentBasicRootVisitorDispatcher.VisitorDispatcher);
                yield return (root.Application, ApplicationBasicRootVisitorDispatcher.VisitorDispatcher);
                yield return (root.Operations, OperationsBasicRootVisitorDispatcher.VisitorDispatcher);
                yield return (root.License, LicenseBasicRootVisitorDispatcher.VisitorDispatcher);
                yield return (root.NodeIdentity, NodeIdentityBasicRootVisitorDispatcher.VisitorDispatcher);
                yield return (root.NodeEnvironment, NodeEnvironmentBasicRootVisitorDispatcher.VisitorDispatcher);
                yield return (root.NodeIdentityExtraInformation, NodeIdentityExtraInformationBasicRootVisitorDispatcher.VisitorDispatcher);
            }
        }

        /// <summary>
        /// The class has no fields, so one shared instance serves every caller, including the
        /// parent dispatcher that hands it out for "Root.Basic".
        /// </summary>
        public static BasicRootVisitorDispatcher VisitorDispatcher { get; } = new BasicRootVisitorDispatcher();

        /// <summary>
        /// Calling this on a Basic group does nothing, so property values are reached only through
        /// the sub-groups.
        /// </summary>
        public void VisitProperties(IHasGroupPath currentGroup, IBlipDataGroupPropertyVisitorDispatcher propertyVisitor, IBlipDataGroupPropertyVisitorDispatcherModelValues values)
        {
        }

        /// <summary>
        /// A property name asked for at this level is silently ignored rather than reported as
        /// unknown.
        /// </summary>
        public void VisitSpecificProperty(IHasGroupPath currentGroup, string propertyName, IBlipDataGroupPropertyVisitorDispatcher propertyVisitor, IBlipDataGroupPropertyVisitorDispatcherModelValues values)
        {
        }
    }
}
