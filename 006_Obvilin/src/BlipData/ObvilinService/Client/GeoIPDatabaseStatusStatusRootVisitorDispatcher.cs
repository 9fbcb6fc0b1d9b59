/*
 * Exposes a GeoIPDatabaseStatusStatusRoot model to the blip-data visitor framework.
 * VisitProperties passes all three of its properties to a property visitor, and
 * VisitSpecificProperty passes only the one named by the caller. For each property a lens is built
 * that reads the model's current value and writes back through the model's value holder. The
 * visitor receives that lens along with the group and the values object. The group has no
 * sub-groups, so a traversal stops here.
 */
namespace Obvilin.BlipData.ObvilinService.Client
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using Obvilin.Protocol.Model;
    using Obvilin.Service.Shared;
    using Obvilin.Service.Shared.BlipData;
    using Obvilin.BlipData.Common;

    internal class GeoIPDatabaseStatusStatusRootVisitorDispatcher : IBlipDataGroupVisitorDispatcher
    {
        /// <summary>
        /// Single shared instance handed out to callers; the class holds no fields, so every caller
        /// gets the same behaviour.
        /// </summary>
        public static GeoIPDatabaseStatusStatusRootVisitorDispatcher VisitorDispatcher { get; } = new GeoIPDatabaseStatusStatusRootVisitorDispatcher();

        /// <summary>
        /// Returns null for any requested name, because this group has no nested groups to descend
        /// into.
        /// </summary>
        public (IHasGroupPath group, IBlipDataGroupVisitorDispatcher dispatcher)? FindSubGroup(IHasGroupPath currentGroup, string group)
        {
            return null;
        }

        public IEnumerable<(IHasGroupPath group, IBlipDataGroupVisitorDispatcher dispatcher)> EnumerateSubGroups(IHasGroupPath currentGroup)
        {
            var model = (currentGroup as GeoIPDatabaseStatusStatusRoot)!;

            // Yields nothing, so a walker enumerating the children of this group reaches no
            // further groups.
            yield break;
        }

        public void VisitProperties(IHasGroupPath currentGroup, IBlipDataGroupPropertyVisitorDispatcher propertyVisitor, IBlipDataGroupPropertyVisitorDispatcherModelValues values)
        {
            var model = currentGroup as GeoIPDatabaseStatusStatusRoot;
            // A group of any other type is ignored without error, and the property visitor is
            // never called.
            if (model == null)
            {
                return;
            }

            {
                // The getter reads the nullable DateTime from the model. The setter looks up the
                // mutable entry by the property's name in the value holder and calls Update on it,
                // so writes go through the holder rather than through a property setter.
                var lens = LensPropDateTimeUTC<GeoIPDatabaseStatusStatusRoot>.Create(model, nameof(GeoIPDatabaseStatusStatusRoot.LatestUpdateCheck),
                    () => model.LatestUpdateCheck.Value, (v) => ((IHasValueHolder)model).ValueHolder.GetMutableValue<DateTime?>(nameof(model.LatestUpdateCheck)).Update(v));
                // The visitor sees the properties in this fixed order: LatestUpdateCheck, then
                // DatabaseType, then DatabaseVersion.
                propertyVisitor.VisitDateTimeUTCProperty(currentGroup, model, lens, values);
            }
            {
                var lens = LensPropString<GeoIPDatabaseStatusStatusRoot>.Create(model, nameof(GeoIPDatabaseStatusStatusRoot.DatabaseType),
                    () => model.DatabaseType.Value, (v) => ((IHasValueHolder)model).ValueHolder.GetMutableValue<string?>(nameof(model.DatabaseType)).Update(v));
                propertyVisitor.VisitStringProperty(currentGroup, model, lens, values);
            }
            {
                var lens = LensPropString<GeoIPDatabaseStatusStatusRoot>.Create(model, nameof(GeoIPDatabaseStatusStatusRoot.DatabaseVersion),
                    () => model.DatabaseVersion.Value, (v) => ((IHasValueHolder)model).ValueHolder.GetMutableValue<string?>(nameof(model.DatabaseVersion)).Update(v));
                propertyVisitor.VisitStringProperty(currentGroup, model, lens, values);
            }

            return;
        }

        public void VisitSpecificProperty(IHasGroupPath currentGroup, string propertyName, IBlipDataGroupPropertyVisitorDispatcher propertyVisitor, IBlipDataGroupPropertyVisitorDispatcherModelValues values)
        {
            var model = currentGroup as GeoIPDatabaseStatusStatusRoot;
            if (model == null)
            {
                return;
            }

            // nameof yields compile-time constant labels such as "DatabaseType", and C# string
            // switches compare ordinally, so "databaseType" matches no case. An unknown name falls
            // through without visiting anything.
            switch (propertyName)
            {
                case nameof(model.LatestUpdateCheck):
                    {
                        // Builds the same lens as VisitProperties does, so visiting one property
                        // by name reaches the visitor exactly as it would during the full walk.
                        var lens = LensPropDateTimeUTC<GeoIPDatabaseStatusStatusRoot>.Create(model, nameof(GeoIPDatabaseStatusStatusRoot.LatestUpdateCheck),
                            () => model.LatestUpdateCheck.Value, (v) => ((IHasValueHolder)model).ValueHolder.GetMutableValue<DateTime?>(nameof(model.LatestUpdateCheck)).Update(v));
                        propertyVisitor.VisitDateTimeUTCProperty(currentGroup, model, lens, values);
                    }

                    break;
                case nameof(model.DatabaseType):
                    {
                        var lens = LensPropString<GeoIPDatabaseStatusStatusRoot>.Create(model, nameof(GeoIPDatabaseStatusStatusRoot.DatabaseType),
                            () => model.DatabaseType.Value, (v) => ((IHasValueHolder)model).ValueHolder.GetMutableValue<string?>(nameof(model.DatabaseType)).Update(v));
                        propertyVisitor.VisitStringProperty(currentGroup, model, lens, values);
                    }

                    break;
                case nameof(model.DatabaseVersion):
                    {
                        var lens = LensPropString<GeoIPDatabaseStatusStatusRoot>.Create(model, nameof(GeoIPDatabaseStatusStatusRoot.DatabaseVersion),
                            () => model.DatabaseVersion.Value, (v) => ((IHasValueHolder)model).ValueHolder.GetMutableValue<string?>(nameof(model.DatabaseVersion)).Update(v));
                        propertyVisitor.VisitStringProperty(currentGroup, model, lens, values);
                    }

                    break;
            }

            return;
        }
    }
}
