/*
 * Describes a status group with three configuration values (the time of the latest update check, a
 * database type and a database version) and lets a visitor read and write them. The group reports
 * its names, has no nested groups, and hands out one shared dispatcher that holds no state. The
 * dispatcher casts the group it receives back to this type. For each property it builds a lens
 * from getter and setter lambdas over the ConfigurationValue's Value and passes it, with the
 * optional model values, to the property visitor. It visits either all three properties in
 * declaration order or a single one by name.
 */
using Obvilin.Service.Shared.BlipData;
using System;
using System.Collections.Generic;

namespace Obvilin.BlipData.ObvilinService.Client
{
    public class GeoIPDatabaseStatusStatusRoot : IBlipDataGroup, IBlipRootGroup
    {
        public ConfigurationValue<DateTime?> LatestUpdateCheck { get; }
        public ConfigurationValue<string?> DatabaseType { get; }
        public ConfigurationValue<string?> DatabaseVersion { get; }
        
        /// <summary>
        /// Names come in the same order VisitProperties visits them. Nothing ties these string
        /// literals to the dispatcher's literals and switch cases at compile time, so renaming a
        /// property means changing all of them together.
        /// </summary>
        IEnumerable<string> IBlipDataGroup.PropNames()
        {
            yield return "LatestUpdateCheck";
            yield return "DatabaseType";
            yield return "DatabaseVersion";
        }
        
        IEnumerable<string> IBlipDataGroup.ListNames()
        {
            yield return "LatestUpdateCheck";
            yield return "DatabaseType";
            yield return "DatabaseVersion";
        }
        
        /// <summary>
        /// There are no nested groups, which matches FindSubGroup returning null and
        /// EnumerateSubGroups yielding nothing.
        /// </summary>
        IEnumerable<IBlipDataGroup> IBlipDataGroup.Groups() { return Array.Empty<IBlipDataGroup>(); }
        IEnumerable<Type> IBlipDataGroup.ListItemTypes() { return Array.Empty<Type>(); }
        
        /// <summary>
        /// Returns a fresh instance built with the parameterless constructor, as the baseline for
        /// comparison.
        /// </summary>
        IBlipDataGroup IBlipDataGroup.CreateNullInstanceForCompare() => new GeoIPDatabaseStatusStatusRoot();
        
        bool IBlipDataGroup.SupportsCustomVisitorDispatcher => false;
        
        /// <summary>
        /// Every instance returns the same static dispatcher, so one dispatcher serves all groups
        /// of this type.
        /// </summary>
        public IBlipDataGroupVisitorDispatcher VisitorDispatcher => GeoIPDatabaseStatusStatusRootVisitorDispatcher.VisitorDispatcher;
    }
    
    internal class GeoIPDatabaseStatusStatusRootVisitorDispatcher : IBlipDataGroupVisitorDispatcher
    {
        public GeoIPDatabaseStatusStatusRootVisitorDispatcher() { }
        
        /// <summary>
        /// The static instance is created once when the type initializes, but the public
        /// constructor still allows other instances.
        /// </summary>
        public static GeoIPDatabaseStatusStatusRootVisitorDispatcher VisitorDispatcher { get; } = new GeoIPDatabaseStatusStatusRootVisitorDispatcher();
        
        /// <summary>
        /// This group has no sub-groups, so any name returns null rather than throwing.
        /// </summary>
        public (IBlipDataGroup, IBlipDataGroupVisitorDispatcher)? FindSubGroup(IBlipDataGroup currentGroup, string group)
        {
            return null;
        }
        
        public IEnumerable<(IBlipDataGroup, IBlipDataGroupVisitorDispatcher)> EnumerateSubGroups(IBlipDataGroup currentGroup)
        {
            yield break;
        }
        
        public void VisitProperties(IBlipDataGroup currentGroup, IBlipDataGroupPropertyVisitorDispatcher propertyVisitor, IBlipDataGroupPropertyVisitorDispatcherModelValues? values)
        {
            // If the group is of another type, the cast yields null and the method returns without
            // visiting anything.
            var g = currentGroup as GeoIPDatabaseStatusStatusRoot;
            // Each lens closes over g, so a visitor that writes through the setter changes the
            // ConfigurationValue's Value on this instance directly.
            if (g != null)
            {
                // LatestUpdateCheck
                propertyVisitor.VisitDateTimeUTCProperty(currentGroup, g, LensPropDateTimeUTC<GeoIPDatabaseStatusStatusRoot>.Create(g, "LatestUpdateCheck", () => g.LatestUpdateCheck.Value, newValue => g.LatestUpdateCheck.Value = newValue), values);
                // DatabaseType
                propertyVisitor.VisitStringProperty<GeoIPDatabaseStatusStatusRoot>(currentGroup, g, LensPropString<GeoIPDatabaseStatusStatusRoot>.Create(g, "DatabaseType", () => g.DatabaseType.Value, newValue => g.DatabaseType.Value = newValue), values);
                // DatabaseVersion
                propertyVisitor.VisitStringProperty<GeoIPDatabaseStatusStatusRoot>(currentGroup, g, LensPropString<GeoIPDatabaseStatusStatusRoot>.Create(g, "DatabaseVersion", () => g.DatabaseVersion.Value, newValue => g.DatabaseVersion.Value = newValue), values);
            }
        }
        
        public void VisitSpecificProperty(IBlipDataGroup currentGroup, string propertyName, IBlipDataGroupPropertyVisitorDispatcher propertyVisitor, IBlipDataGroupPropertyVisitorDispatcherModelValues? values)
        {
            var g = currentGroup as GeoIPDatabaseStatusStatusRoot;
            if (g != null)
            {
                // String switch matching is ordinal and case-sensitive, so "databasetype" falls
                // through to default and visits nothing.
                switch (propertyName)
                {
                    case "LatestUpdateCheck":
                        propertyVisitor.VisitDateTimeUTCProperty<GeoIPDatabaseStatusStatusRoot>(currentGroup, g, LensPropDateTimeUTC<GeoIPDatabaseStatusStatusRoot>.Create(g, "LatestUpdateCheck", () => g.LatestUpdateCheck.Value, newValue => g.LatestUpdateCheck.Value = newValue), values);
                        return;
                    case "DatabaseType":
                        propertyVisitor.VisitStringProperty<GeoIPDatabaseStatusStatusRoot>(currentGroup, g, LensPropString<GeoIPDatabaseStatusStatusRoot>.Create(g, "DatabaseType", () => g.DatabaseType.Value, newValue => g.DatabaseType.Value = newValue), values);
                        return;
                    case "DatabaseVersion":
                        propertyVisitor.VisitStringProperty<GeoIPDatabaseStatusStatusRoot>(currentGroup, g, LensPropString<GeoIPDatabaseStatusStatusRoot>.Create(g, "DatabaseVersion", () => g.DatabaseVersion.Value, newValue => g.DatabaseVersion.Value = newValue), values);
                        return;
                    // Unknown property names are ignored silently instead of raising an error.
                    default:
                        break;
                }
            }
        }
    }
}
