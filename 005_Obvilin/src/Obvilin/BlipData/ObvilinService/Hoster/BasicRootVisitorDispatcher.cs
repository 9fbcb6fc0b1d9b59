/*
 * Routes visits from a BasicRoot group to its seven child groups, pairing each child with the
 * dispatcher that can walk it. FindSubGroup resolves one child by exact name, and
 * EnumerateSubGroups yields all seven in a fixed order. A caller descends the tree one level at a
 * time by using the dispatcher returned alongside each child. Property visits do nothing at this
 * level.
 */
#nullable enable
using System.Collections.Generic;
using Obvilin.Service.Shared.BlipData;

namespace Obvilin.BlipData.ObvilinService.Hoster {
    internal class BasicRootVisitorDispatcher: IBlipDataGroupVisitorDispatcher {
        public BasicRootVisitorDispatcher() {
            // There is no state and no input, so this class can easily be a singleton. In order to make that easier, we provide a static "VisitorDispatcher" property.
        }

        public static BasicRootVisitorDispatcher VisitorDispatcher { get; } = new BasicRootVisitorDispatcher();
        /// <summary>
        /// Matching uses ordinal, case-sensitive string equality, so "environment" or a null name
        /// finds nothing. A group that is not a BasicRoot also gets null. A name added here should
        /// also be added to EnumerateSubGroups so the two stay in step.
        /// </summary>
        public (IBlipDataGroup group, IBlipDataGroupVisitorDispatcher visitorDispatcher)? FindSubGroup(IBlipDataGroup currentGroup, string group) {
            if(currentGroup is BasicRoot basicRoot) {
                if(group == "Environment") return (basicRoot.Environment, EnvironmentBasicRootVisitorDispatcher.VisitorDispatcher);
                if(group == "Application") return (basicRoot.Application, ApplicationBasicRootVisitorDispatcher.VisitorDispatcher);
                if(group == "Operations") return (basicRoot.Operations, OperationsBasicRootVisitorDispatcher.VisitorDispatcher);
                if(group == "License") return (basicRoot.License, LicenseBasicRootVisitorDispatcher.VisitorDispatcher);
                if(group == "NodeIdentity") return (basicRoot.NodeIdentity, NodeIdentityBasicRootVisitorDispatcher.VisitorDispatcher);
                if(group == "NodeEnvironment") return (basicRoot.NodeEnvironment, NodeEnvironmentBasicRootVisitorDispatcher.VisitorDispatcher);
                if(group == "NodeIdentityExtraInformation") return (basicRoot.NodeIdentityExtraInformation, NodeIdentityExtraInformationBasicRootVisitorDispatcher.VisitorDispatcher);

            }

            return null;
        }

        /// <summary>
        /// Runs lazily as an iterator: the type check and the property reads happen only when
        /// enumeration starts, so the caller sees the child instances current at that moment. A
        /// group that is not a BasicRoot yields an empty sequence.
        /// </summary>
        public IEnumerable<(IBlipDataGroup group, IBlipDataGroupVisitorDispatcher visitorDispatcher)> EnumerateSubGroups(IBlipDataGroup currentGroup) {
            if(currentGroup is BasicRoot basicRoot) {
                yield return (basicRoot.Environment, EnvironmentBasicRootVisitorDispatcher.VisitorDispatcher);
                yield return (basicRoot.Application, ApplicationBasicRootVisitorDispatcher.VisitorDispatcher);
                yield return (basicRoot.Operations, OperationsBasicRootVisitorDispatcher.VisitorDispatcher);
                yield return (basicRoot.License, LicenseBasicRootVisitorDispatcher.VisitorDispatcher);
                yield return (basicRoot.NodeIdentity, NodeIdentityBasicRootVisitorDispatcher.VisitorDispatcher);
                yield return (basicRoot.NodeEnvironment, NodeEnvironmentBasicRootVisitorDispatcher.VisitorDispatcher);
                yield return (basicRoot.NodeIdentityExtraInformation, NodeIdentityExtraInformationBasicRootVisitorDispatcher.VisitorDispatcher);

            }
        }

        /// <summary>
        /// Both property methods are empty: nothing is visited and values is ignored, so visitors
        /// get no callbacks for this group itself.
        /// </summary>
        public void VisitProperties(IBlipDataGroup currentGroup, IBlipDataGroupPropertyVisitorDispatcher propertyVisitor, IBlipDataGroupPropertyVisitorDispatcherModelValues? values) {
        }

        public void VisitSpecificProperty(IBlipDataGroup currentGroup, string propertyName, IBlipDataGroupPropertyVisitorDispatcher propertyVisitor, IBlipDataGroupPropertyVisitorDispatcherModelValues? values) {
        }
    }
}
