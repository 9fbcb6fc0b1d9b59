/*
 * Holds three hosted values as a blip data group: a nullable DateTime and two strings. The group
 * has no child groups or types. Its explicit interface members return fixed data: two identical
 * lists of three path strings, empty sequences, a new instance and false. Visiting its properties
 * is handed off to the shared GeoIPDatabaseStatusStatusRootVisitorDispatcher.
 */
using System;
using System.Collections.Generic;
using Obvilin.Service.Shared.BlipData;

namespace Obvilin.BlipData.ObvilinService.Hoster
{
    public class GeoIPDatabaseStatusStatusRoot : IBlipDataGroup
    {
        /// <summary>
        /// Yields the same three strings, in the same order, as the next member.
        /// </summary>
        IEnumerable<string> IBlipDataGroup.__n1dc3efbfa278faa09a73df68()
        {
            yield return "GeoIPDatabaseStatus";
            yield return "GeoIPDatabaseStatus/GeoIPDatabaseStatusStatusRoot";
            yield return "Obvilin/GeoIPDatabaseStatusStatus";
        }

        IEnumerable<string> IBlipDataGroup.__n6147b746d11eb4b2c5105366()
        {
            yield return "GeoIPDatabaseStatus";
            yield return "GeoIPDatabaseStatus/GeoIPDatabaseStatusStatusRoot";
            yield return "Obvilin/GeoIPDatabaseStatusStatus";
        }

        /// <summary>
        /// Both this member and the next yield nothing, so the group declares no children and no
        /// types.
        /// </summary>
        IEnumerable<IBlipDataGroup> IBlipDataGroup.__ne9715498a7b4160fc634457c()
        {
            yield break;
        }

        IEnumerable<Type> IBlipDataGroup.__ncabbbc41b8cc056239026c1d()
        {
            yield break;
        }

        IBlipDataGroup IBlipDataGroup.__n05d4a86eda600564a100ec52()
        {
            // The new instance gets its own fresh hosted values; nothing is carried over from this
            // one.
            return new GeoIPDatabaseStatusStatusRoot();
        }

        bool IBlipDataGroup.__n6b7886a3dc098abe103c1de2()
        {
            // Always false, whatever the group's values hold.
            return false;
        }

        /// <summary>
        /// The type argument is DateTime? rather than DateTime, so null is an allowed value here.
        /// </summary>
        public Service.Shared.BlipData.BlipHostedValue<System.DateTime?> LatestUpdateCheck { get; } = new Service.Shared.BlipData.BlipHostedValue<System.DateTime?>();
        public Service.Shared.BlipData.BlipHostedValue<string> DatabaseType { get; } = new Service.Shared.BlipData.BlipHostedValue<string>();
        public Service.Shared.BlipData.BlipHostedValue<string> DatabaseVersion { get; } = new Service.Shared.BlipData.BlipHostedValue<string>();

        /// <summary>
        /// Returns the static singleton on each access instead of creating a new dispatcher.
        /// </summary>
        public Service.Shared.BlipData.IBlipDataGroupVisitorDispatcher VisitorDispatcher => GeoIPDatabaseStatusStatusRootVisitorDispatcher.VisitorDispatcher;
    }
}
