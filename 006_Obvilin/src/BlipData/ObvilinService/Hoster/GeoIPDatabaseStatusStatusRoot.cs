/*
 * Describes a status group of three single hosted values: the time of the latest update check, a
 * database type and a database version. The check time is nullable, so it can hold no time at all.
 * Through IHasGroupPath, generic code can list the group's members, get a clean instance and find
 * its visitor dispatcher without knowing this class.
 */
#nullable enable
using Obvilin.Service.Shared;
using Obvilin.Service.Shared.BlipData;
using Obvilin.BlipData.Common;
using System;
using System.Collections.Generic;
namespace Obvilin.BlipData.ObvilinService.Hoster
{
    public class GeoIPDatabaseStatusStatusRoot: IHasGroupPath
    {
        //This file was automatically generated. Please do not modify.
        public BlipHostedValue<System.Nullable<System.DateTime>> LatestUpdateCheck
        {
            get;
        }
        public BlipHostedValue<string> DatabaseType
        {
            get;
        }
        public BlipHostedValue<string> DatabaseVersion
        {
            get;
        }
        GroupPath IHasGroupPath.GroupPath { get; }
        IEnumerable<string> IHasGroupPath.EnumerateSubItems()
        {
            yield return "LatestUpdateCheck";
            yield return "DatabaseType";
            yield return "DatabaseVersion";
        }
        IEnumerable<string> IHasGroupPath.EnumerateProperties()
        {
            yield return "LatestUpdateCheck";
            yield return "DatabaseType";
            yield return "DatabaseVersion";
        }
        IEnumerable<IHasGroupPath> IHasGroupPath.EnumerateSubGroups()
        {
            return System.Array.Empty<IHasGroupPath>();
        }
        /// <summary>
        /// This list is empty because the group holds only plain values, with no keyed collections
        /// whose element types would need listing.
        /// </summary>
        IEnumerable<Type> IHasGroupPath.EnumerateRelatedShapes()
        {
            return System.Array.Empty<Type>();
        }
        /// <summary>
        /// Builds a new instance rather than resetting this one, so the current object is left
        /// unchanged.
        /// </summary>
        IHasGroupPath IHasGroupPath.CreateClean()
        {
            return new GeoIPDatabaseStatusStatusRoot();
        }
        bool IHasGroupPath.AllowedDuringSetup { get { return false; } }
        public IBlipDataGroupVisitorDispatcher VisitorDispatcher => GeoIPDatabaseStatusStatusRootVisitorDispatcher.VisitorDispatcher;
    }
}
