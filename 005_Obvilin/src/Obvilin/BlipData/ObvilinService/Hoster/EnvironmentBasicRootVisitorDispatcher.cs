/*
 * Exposes the string fields of an EnvironmentBasicRoot to a property visitor, and reports that the
 * group has no subgroups. Callers either walk all seven properties with VisitProperties or ask for
 * one by name with VisitSpecificProperty. Both build the same lens for each property: a name, a
 * getter that reads the hosted value's Value, and a setter that calls its Update. The dispatcher
 * keeps no per-group state, so the single static instance can serve any number of groups.
 */
using Obvilin.Service.Shared.BlipData;
using System.Collections;
using System.Collections.Generic;

namespace Obvilin.BlipData.ObvilinService.Hoster
{
    class EnvironmentBasicRootVisitorDispatcher : IBlipDataGroupVisitorDispatcher
    {
        /// <summary>
        /// One shared instance is enough because no method reads or writes instance fields;
        /// everything comes from the arguments.
        /// </summary>
        public static EnvironmentBasicRootVisitorDispatcher VisitorDispatcher { get;  } = new EnvironmentBasicRootVisitorDispatcher();

        /// <summary>
        /// Returns null for every group name. A lookup by name below an EnvironmentBasicRoot never
        /// finds a child.
        /// </summary>
        public (IBlipDataGroup group, IBlipDataGroupVisitorDispatcher visitorDispatcher)? FindSubGroup(IBlipDataGroup currentGroup, string group)
        {
            return null;
        }

        /// <summary>
        /// Yields an empty sequence for any input, null included, so walkers treat this group as a
        /// leaf.
        /// </summary>
        public IEnumerable<(IBlipDataGroup group, IBlipDataGroupVisitorDispatcher visitorDispatcher)> EnumerateSubGroups(IBlipDataGroup currentGroup)
        {
            var omg = currentGroup as EnvironmentBasicRoot;

            yield break;
        }

        public void VisitProperties(IBlipDataGroup currentGroup, IBlipDataGroupPropertyVisitorDispatcher propertyVisitor,
            IBlipDataGroupPropertyVisitorDispatcherModelValues values)
        {
            // The as-cast gives null when the group is null or of another type, and then no
            // property is visited and nothing is thrown.
            var omg = currentGroup as EnvironmentBasicRoot;
            if (omg != null) {

                // Each line builds a fresh lens whose lambdas capture omg. Reads and writes
                // therefore hit the live hosted values when the visitor invokes them, not a
                // snapshot taken now. The visitor receives the properties in exactly this order,
                // OSPlatform first and CurrentUTCOffset last.
                propertyVisitor.VisitStringProperty(currentGroup, omg, LensPropString<EnvironmentBasicRoot>.Create(omg, nameof(omg.OSPlatform), () => omg.OSPlatform.Value, v => omg.OSPlatform.Update(v)), values);
                propertyVisitor.VisitStringProperty(currentGroup, omg, LensPropString<EnvironmentBasicRoot>.Create(omg, nameof(omg.OSVersion), () => omg.OSVersion.Value, v => omg.OSVersion.Update(v)), values);
                propertyVisitor.VisitStringProperty(currentGroup, omg, LensPropString<EnvironmentBasicRoot>.Create(omg, nameof(omg.OSArchitecture), () => omg.OSArchitecture.Value, v => omg.OSArchitecture.Update(v)), values);
                propertyVisitor.VisitStringProperty(currentGroup, omg, LensPropString<EnvironmentBasicRoot>.Create(omg, nameof(omg.OSDistributor), () => omg.OSDistributor.Value, v => omg.OSDistributor.Update(v)), values);
                propertyVisitor.VisitStringProperty(currentGroup, omg, LensPropString<EnvironmentBasicRoot>.Create(omg, nameof(omg.OSRelease), () => omg.OSRelease.Value, v => omg.OSRelease.Update(v)), values);
                propertyVisitor.VisitStringProperty(currentGroup, omg, LensPropString<EnvironmentBasicRoot>.Create(omg, nameof(omg.TZID), () => omg.TZID.Value, v => omg.TZID.Update(v)), values);
                propertyVisitor.VisitStringProperty(currentGroup, omg, LensPropString<EnvironmentBasicRoot>.Create(omg, nameof(omg.CurrentUTCOffset), () => omg.CurrentUTCOffset.Value, v => omg.CurrentUTCOffset.Update(v)), values);
            }
        }


        public void VisitSpecificProperty(IBlipDataGroup currentGroup, string propertyName, IBlipDataGroupPropertyVisitorDispatcher propertyVisitor,
            IBlipDataGroupPropertyVisitorDispatcherModelValues values)
        {
            // The same silent no-op as in VisitProperties applies when the group is not an
            // EnvironmentBasicRoot.
            var omg = currentGroup as EnvironmentBasicRoot;
            if (omg != null) {

                // Names are compared with ==, which is ordinal and case-sensitive. For example,
                // "TZID" matches the sixth branch, while "tzid", an unknown name or null matches
                // none, and the call visits nothing. Only the first match runs, and each branch
                // builds the same lens as in VisitProperties.
                if (propertyName == nameof(omg.OSPlatform))
                    propertyVisitor.VisitStringProperty(currentGroup, omg, LensPropString<EnvironmentBasicRoot>.Create(omg, nameof(omg.OSPlatform), () => omg.OSPlatform.Value, v => omg.OSPlatform.Update(v)), values);
                else if (propertyName == nameof(omg.OSVersion))
                    propertyVisitor.VisitStringProperty(currentGroup, omg, LensPropString<EnvironmentBasicRoot>.Create(omg, nameof(omg.OSVersion), () => omg.OSVersion.Value, v => omg.OSVersion.Update(v)), values);
                else if (propertyName == nameof(omg.OSArchitecture))
                    propertyVisitor.VisitStringProperty(currentGroup, omg, LensPropString<EnvironmentBasicRoot>.Create(omg, nameof(omg.OSArchitecture), () => omg.OSArchitecture.Value, v => omg.OSArchitecture.Update(v)), values);
                else if (propertyName == nameof(omg.OSDistributor))
                    propertyVisitor.VisitStringProperty(currentGroup, omg, LensPropString<EnvironmentBasicRoot>.Create(omg, nameof(omg.OSDistributor), () => omg.OSDistributor.Value, v => omg.OSDistributor.Update(v)), values);
                else if (propertyName == nameof(omg.OSRelease))
                    propertyVisitor.VisitStringProperty(currentGroup, omg, LensPropString<EnvironmentBasicRoot>.Create(omg, nameof(omg.OSRelease), () => omg.OSRelease.Value, v => omg.OSRelease.Update(v)), values);
                else if (propertyName == nameof(omg.TZID))
                    propertyVisitor.VisitStringProperty(currentGroup, omg, LensPropString<EnvironmentBasicRoot>.Create(omg, nameof(omg.TZID), () => omg.TZID.Value, v => omg.TZID.Update(v)), values);
                else if (propertyName == nameof(omg.CurrentUTCOffset))
                    propertyVisitor.VisitStringProperty(currentGroup, omg, LensPropString<EnvironmentBasicRoot>.Create(omg, nameof(omg.CurrentUTCOffset), () => omg.CurrentUTCOffset.Value, v => omg.CurrentUTCOffset.Update(v)), values);
            }
        }
    }
}
