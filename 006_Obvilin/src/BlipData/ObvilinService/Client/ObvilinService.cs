/*
 * Declares three status roots that describe their own shape through explicit IHasGroupPath
 * members. Each root lists its public properties as both sub-items and properties, reports no
 * nested sub-groups, names the element types of its keyed collections as related shapes, and
 * builds an empty copy of itself through CreateClean. Visiting goes through a static dispatcher on
 * a companion class with the matching name.
 */
using Obvilin.BlipData.Common;
using Obvilin.Service.Shared;
using Obvilin.Service.Shared.BlipData;
using System;
using System.Collections.Generic;

namespace Obvilin.BlipData.ObvilinService.Client
{
    /// <summary>
    /// Holds three scalar current values and no collections, so it has no related shapes to report.
    /// </summary>
    public class GeoIPDatabaseStatusStatusRoot : IHasGroupPath, IHasValueHolder
    {
        public ICurrentValue<DateTime?> LatestUpdateCheck { get; }
        public ICurrentValue<string> DatabaseType { get; }
        public ICurrentValue<string> DatabaseVersion { get; }

        GroupPath IHasGroupPath.GroupPath { get; }

        /// <summary>
        /// Returns the same three names, in the same order, as EnumerateProperties.
        /// </summary>
        IEnumerable<string> IHasGroupPath.EnumerateSubItems()
        {
            yield return nameof(LatestUpdateCheck);
            yield return nameof(DatabaseType);
            yield return nameof(DatabaseVersion);
        }

        IEnumerable<string> IHasGroupPath.EnumerateProperties()
        {
            yield return nameof(LatestUpdateCheck);
            yield return nameof(DatabaseType);
            yield return nameof(DatabaseVersion);
        }

        IEnumerable<IHasGroupPath> IHasGroupPath.EnumerateSubGroups() => Array.Empty<IHasGroupPath>();

        IEnumerable<Type> IHasGroupPath.EnumerateRelatedShapes() => Array.Empty<Type>();

        /// <summary>
        /// Returns a new instance of this same type whose properties have their default values.
        /// </summary>
        IHasGroupPath IHasGroupPath.CreateClean() => new GeoIPDatabaseStatusStatusRoot();
        /// <summary>
        /// All three roots in this file report false here.
        /// </summary>
        bool IHasGroupPath.AllowedDuringSetup => false;

        IValueHolder IHasValueHolder.ValueHolder { get; }

        public IBlipDataGroupVisitorDispatcher VisitorDispatcher => GeoIPDatabaseStatusStatusRootVisitorDispatcher.VisitorDispatcher;
    }

    public class RelayLinkStatusRoot : IHasGroupPath, IHasValueHolder
    {

        /// <summary>
        /// Keyed by Guid, while the collections in IPInfoStatusRoot are keyed by string.
        /// </summary>
        public BlipClientKeyedCollection<RelayConnectedServer, Guid> RelayConnectedServers { get; }

        GroupPath IHasGroupPath.GroupPath { get; }

        IEnumerable<string> IHasGroupPath.EnumerateSubItems() { yield return nameof(RelayConnectedServers); }

        IEnumerable<string> IHasGroupPath.EnumerateProperties() { yield return nameof(RelayConnectedServers); }

        IEnumerable<IHasGroupPath> IHasGroupPath.EnumerateSubGroups() => Array.Empty<IHasGroupPath>();

        /// <summary>
        /// Names the element type of RelayConnectedServers, the only collection on this root.
        /// </summary>
        IEnumerable<Type> IHasGroupPath.EnumerateRelatedShapes()
        {
            yield return typeof(RelayConnectedServer);
        }

        IHasGroupPath IHasGroupPath.CreateClean() => new RelayLinkStatusRoot();

        bool IHasGroupPath.AllowedDuringSetup => false;

        IValueHolder IHasValueHolder.ValueHolder { get; }

        public IBlipDataGroupVisitorDispatcher VisitorDispatcher => RelayLinkStatusRootVisitorDispatcher.VisitorDispatcher;
    }
    
    public class IPInfoStatusRoot : IHasGroupPath, IHasValueHolder
    {

        public BlipClientKeyedCollection<LatestIPObservation, string> LatestIPObservations { get; }
        /// <summary>
        /// The property shares its name with its element type, so nameof below yields "PardonInfo",
        /// and typeof still resolves to the type.
        /// </summary>
        public BlipClientKeyedCollection<PardonInfo, string> PardonInfo { get; }

        GroupPath IHasGroupPath.GroupPath { get; }

        IEnumerable<string> IHasGroupPath.EnumerateSubItems()
        {
            yield return nameof(LatestIPObservations);
            yield return nameof(PardonInfo);
        }

        IEnumerable<string> IHasGroupPath.EnumerateProperties()
        {
            yield return nameof(LatestIPObservations);
            yield return nameof(PardonInfo);
        }

        IEnumerable<IHasGroupPath> IHasGroupPath.EnumerateSubGroups() => Array.Empty<IHasGroupPath>();

        /// <summary>
        /// Lists the element types in the same order as their collections appear in
        /// EnumerateProperties.
        /// </summary>
        IEnumerable<Type> IHasGroupPath.EnumerateRelatedShapes()
        {
            yield return typeof(LatestIPObservation);
            yield return typeof(PardonInfo);
        }

        IHasGroupPath IHasGroupPath.CreateClean() => new IPInfoStatusRoot();

        bool IHasGroupPath.AllowedDuringSetup => false;

        IValueHolder IHasValueHolder.ValueHolder { get; }

        public IBlipDataGroupVisitorDispatcher VisitorDispatcher => IPInfoStatusRootVisitorDispatcher.VisitorDispatcher;
    }
}
