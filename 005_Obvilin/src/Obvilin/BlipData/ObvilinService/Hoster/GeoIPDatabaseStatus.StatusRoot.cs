/*
 * Exposes the three properties of a GeoIPDatabaseStatusStatusRoot to a property visitor, either
 * all at once or one chosen by name. Each property is passed as a lens built from closures that
 * read its Value and write through its Update on the live object, so the visitor can both read and
 * change it. The group has no subgroups, so child lookup and enumeration come back empty.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using Obvilin.BlipData.Common;
using Obvilin.Service.Shared.BlipData;

namespace Obvilin.BlipData.ObvilinService.Hoster
{
    internal class GeoIPDatabaseStatusStatusRootVisitorDispatcher : IBlipDataGroupVisitorDispatcher
    {
        /// <summary>
        /// Single shared instance; the dispatcher keeps no state, so one object serves every group
        /// of this type.
        /// </summary>
        public static GeoIPDatabaseStatusStatusRootVisitorDispatcher VisitorDispatcher { get; } = new GeoIPDatabaseStatusStatusRootVisitorDispatcher();

        /// <summary>
        /// No subgroups exist, so any name yields null rather than a match.
        /// </summary>
        public (IBlipDataGroup, IBlipDataGroupVisitorDispatcher)? FindSubGroup(IBlipDataGroup currentGroup, string group)
        {
            return null;
        }

        public IEnumerable<(IBlipDataGroup, IBlipDataGroupVisitorDispatcher)> EnumerateSubGroups(IBlipDataGroup currentGroup)
        {
            yield break;
        }

        public void VisitProperties(
            IBlipDataGroup currentGroup,
            IBlipDataGroupPropertyVisitorDispatcher propertyVisitor,
            IBlipDataGroupPropertyVisitorDispatcherModelValues? values)
        {
            // A null group or a group of any other type fails the as-cast, and nothing is visited.
            var currentObj = currentGroup as GeoIPDatabaseStatusStatusRoot;
            if (null != currentObj)
            {
                // Visit order is fixed: the UTC timestamp first, then the two strings. The same
                // lens construction is repeated in VisitSpecificProperty, so a new property must
                // be added in both places.
                propertyVisitor.VisitDateTimeUTCProperty(currentGroup, currentObj, LensPropDateTimeUTC<GeoIPDatabaseStatusStatusRoot>.Create(currentObj, nameof(currentObj.LatestUpdateCheck), () => currentObj.LatestUpdateCheck.Value, v => currentObj.LatestUpdateCheck.Update(v)), values);
                propertyVisitor.VisitStringProperty(currentGroup, currentObj, LensPropString<GeoIPDatabaseStatusStatusRoot>.Create(currentObj, nameof(currentObj.DatabaseType), () => currentObj.DatabaseType.Value, v => currentObj.DatabaseType.Update(v)), values);
                propertyVisitor.VisitStringProperty(currentGroup, currentObj, LensPropString<GeoIPDatabaseStatusStatusRoot>.Create(currentObj, nameof(currentObj.DatabaseVersion), () => currentObj.DatabaseVersion.Value, v => currentObj.DatabaseVersion.Update(v)), values);
            }
        }

        public void VisitSpecificProperty(
            IBlipDataGroup currentGroup,
            string propertyName,
            IBlipDataGroupPropertyVisitorDispatcher propertyVisitor,
            IBlipDataGroupPropertyVisitorDispatcherModelValues? values)
        {
            var currentObj = currentGroup as GeoIPDatabaseStatusStatusRoot;
            if (null != currentObj)
            {
                // Names are compared with case-sensitive ordinal equality against nameof, so
                // "latestUpdateCheck" matches nothing and no property is visited.
                if (nameof(currentObj.LatestUpdateCheck) == propertyName)
                {
                    propertyVisitor.VisitDateTimeUTCProperty(currentGroup, currentObj, LensPropDateTimeUTC<GeoIPDatabaseStatusStatusRoot>.Create(currentObj, nameof(currentObj.LatestUpdateCheck), () => currentObj.LatestUpdateCheck.Value, v => currentObj.LatestUpdateCheck.Update(v)), values);
                }
                else if (nameof(currentObj.DatabaseType) == propertyName)
                {
                    propertyVisitor.VisitStringProperty(currentGroup, currentObj, LensPropString<GeoIPDatabaseStatusStatusRoot>.Create(currentObj, nameof(currentObj.DatabaseType), () => currentObj.DatabaseType.Value, v => currentObj.DatabaseType.Update(v)), values);
                }
                else if (nameof(currentObj.DatabaseVersion) == propertyName)
                {
                    propertyVisitor.VisitStringProperty(currentGroup, currentObj, LensPropString<GeoIPDatabaseStatusStatusRoot>.Create(currentObj, nameof(currentObj.DatabaseVersion), () => currentObj.DatabaseVersion.Value, v => currentObj.DatabaseVersion.Update(v)), values);
                }
            }
        }
    }
}
