/*
 * Lets generic visitor code walk three status root types without knowing their concrete shapes.
 * Given an IHasGroupPath, each dispatcher first checks that it is its own root type. It then hands
 * every property to an IBlipDataGroupPropertyVisitorDispatcher, wrapped in a lens whose getter
 * reads the property's Value and whose setter calls its Update. None of the three roots exposes
 * child groups, so subgroup lookup and enumeration return nothing. Callers either visit all
 * properties in a fixed order or name one property, and both paths build the same lens under the
 * same name, so the two must be changed together.
 */
using Obvilin.BlipData.Common;
using Obvilin.Service.Shared;
using Obvilin.Service.Shared.BlipData;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Immutable;

namespace Obvilin.BlipData.ObvilinService.Hoster
{
    #region StatusRootVisitorDispatcher for ContinuousBlocksStatusRoot

    /// <summary>
    /// Dispatcher for ContinuousBlocksStatusRoot, exposing its two collection properties and no
    /// subgroups.
    /// </summary>
    internal class ContinuousBlocksStatusRootVisitorDispatcher : IBlipDataGroupVisitorDispatcher
    {
        /// <summary>
        /// Shared instance; the class holds no fields, so one instance can serve every root of this
        /// type and every caller.
        /// </summary>
        public static ContinuousBlocksStatusRootVisitorDispatcher VisitorDispatcher { get; } = new ContinuousBlocksStatusRootVisitorDispatcher();

        /// <summary>
        /// Treats the root as a leaf: whatever group name is asked for, the result is null, both
        /// when currentGroup is the wrong type and when it matches.
        /// </summary>
        public (IHasGroupPath, IBlipDataGroupVisitorDispatcher)? FindSubGroup(IHasGroupPath currentGroup, string group)
        {
            // The pattern match both filters and casts; a null currentGroup also fails the is
            // test, so it is handled like a foreign type rather than throwing.
            if (!(currentGroup is ContinuousBlocksStatusRoot typedCurrentGroup))
                return null;

            // No sub-group names are recognized, so even a matching root reports none.
            return null;
        }

        /// <summary>
        /// Iterator method: the body runs only when the caller starts enumerating, and it never
        /// yields, so the sequence is empty for any input.
        /// </summary>
        public IEnumerable<(IHasGroupPath, IBlipDataGroupVisitorDispatcher)> EnumerateSubGroups(IHasGroupPath currentGroup)
        {
            // Ends early for a foreign type; with no yield after it, a matching root also gives an
            // empty sequence.
            if (!(currentGroup is ContinuousBlocksStatusRoot typedCurrentGroup))
                yield break;
        }

        /// <summary>
        /// Visits both properties in order, ContinuousBlocks then ContextObservationInfo, passing
        /// values through to the visitor unchanged; does nothing for a group of another type.
        /// </summary>
        public void VisitProperties(IHasGroupPath currentGroup, IBlipDataGroupPropertyVisitorDispatcher propertyVisitor,
                                    IBlipDataGroupPropertyVisitorDispatcherModelValues values)
        {
            // Silent return rather than an exception, so a mismatched dispatcher and group pair
            // produces no visits at all.
            if (!(currentGroup is ContinuousBlocksStatusRoot typedCurrentGroup))
                return;

            // The lens pairs the name "ContinuousBlocks" with closures over typedCurrentGroup; the
            // getter reads Value when the visitor calls it, not here, so the visitor sees the
            // value current at that moment, and writes go through Update. The collection's third
            // type argument is string.
            propertyVisitor.VisitShapeKeyedCollectionProperty<ContinuousBlocksStatusRoot, ContinuousBlockInfo, string>(currentGroup, typedCurrentGroup,
                                                                                                                      LensPropShapeKeyedCollection<ContinuousBlocksStatusRoot, ContinuousBlockInfo, string>.Create(typedCurrentGroup, "ContinuousBlocks",
                                                                                                                                                                                                                                   () => typedCurrentGroup.ContinuousBlocks.Value,
                                                                                                                                                                                                                                   (v) => typedCurrentGroup.ContinuousBlocks.Update(v)),
                                                                                                                      values);
            // Same pattern for ContextObservationInfo, whose collection is typed with long as its
            // third argument.
            propertyVisitor.VisitShapeKeyedCollectionProperty<ContinuousBlocksStatusRoot, ContextObservationInfo, long>(currentGroup, typedCurrentGroup,
                                                                                                                      LensPropShapeKeyedCollection<ContinuousBlocksStatusRoot, ContextObservationInfo, long>.Create(typedCurrentGroup, "ContextObservationInfo",
                                                                                                                                                                                                                                   () => typedCurrentGroup.ContextObservationInfo.Value,
                                                                                                                                                                                                                                   (v) => typedCurrentGroup.ContextObservationInfo.Update(v)),
                                                                                                                      values);
        }

        /// <summary>
        /// Visits at most one property, chosen by exact, case-sensitive comparison with
        /// propertyName. For example, "ContextObservationInfo" skips the first branch and visits
        /// only that collection, while "contextobservationinfo", null or any unknown name visits
        /// nothing.
        /// </summary>
        public void VisitSpecificProperty(IHasGroupPath currentGroup, string propertyName, IBlipDataGroupPropertyVisitorDispatcher propertyVisitor,
                                          IBlipDataGroupPropertyVisitorDispatcherModelValues values)
        {
            // A foreign group type returns before the name is looked at.
            if (!(currentGroup is ContinuousBlocksStatusRoot typedCurrentGroup))
                return;
            // These names must match the ones given to Create in VisitProperties, or a property
            // listed by a full visit could not be reached by name.
            if (propertyName == "ContinuousBlocks") {
                propertyVisitor.VisitShapeKeyedCollectionProperty<ContinuousBlocksStatusRoot, ContinuousBlockInfo, string>(currentGroup, typedCurrentGroup,
                                                                                                                          LensPropShapeKeyedCollection<ContinuousBlocksStatusRoot, ContinuousBlockInfo, string>.Create(typedCurrentGroup, "ContinuousBlocks",
                                                                                                                                                                                                                                       () => typedCurrentGroup.ContinuousBlocks.Value,
                                                                                                                                                                                                                                       (v) => typedCurrentGroup.ContinuousBlocks.Update(v)),
                                                                                                                          values);
            } else if (propertyName == "ContextObservationInfo") {
                // Builds the identical lens to the one in VisitProperties, so a visitor gets the
                // same name, getter and setter on either path.
                propertyVisitor.VisitShapeKeyedCollectionProperty<ContinuousBlocksStatusRoot, ContextObservationInfo, long>(currentGroup, typedCurrentGroup,
                                                                                                                          LensPropShapeKeyedCollection<ContinuousBlocksStatusRoot, ContextObservationInfo, long>.Create(typedCurrentGroup, "ContextObservationInfo",
                                                                                                                                                                                                                                       () => typedCurrentGroup.ContextObservationInfo.Value,
                                                                                                                                                                                                                                       (v) => typedCurrentGroup.ContextObservationInfo.Update(v)),
                                                                                                                          values);
            }
        }
    }

    #endregion


    #region StatusRootVisitorDispatcher for GeoIPDatabaseStatusStatusRoot

    /// <summary>
    /// Dispatcher for GeoIPDatabaseStatusStatusRoot: one UTC timestamp and two strings, no
    /// subgroups.
    /// </summary>
    internal class GeoIPDatabaseStatusStatusRootVisitorDispatcher : IBlipDataGroupVisitorDispatcher
    {
        /// <summary>
        /// Single stateless instance reused for every GeoIPDatabaseStatusStatusRoot.
        /// </summary>
        public static GeoIPDatabaseStatusStatusRootVisitorDispatcher VisitorDispatcher { get; } = new GeoIPDatabaseStatusStatusRootVisitorDispatcher();

        /// <summary>
        /// Returns null for every group name and every input type, so lookups below this root never
        /// find a child.
        /// </summary>
        public (IHasGroupPath, IBlipDataGroupVisitorDispatcher)? FindSubGroup(IHasGroupPath currentGroup, string group)
        {
            if (!(currentGroup is GeoIPDatabaseStatusStatusRoot typedCurrentGroup))
                return null;

            // Reached only for a matching root, and still reports no subgroup.
            return null;
        }

        /// <summary>
        /// Produces an empty sequence for any input; the type check only ends the iterator earlier.
        /// </summary>
        public IEnumerable<(IHasGroupPath, IBlipDataGroupVisitorDispatcher)> EnumerateSubGroups(IHasGroupPath currentGroup)
        {
            if (!(currentGroup is GeoIPDatabaseStatusStatusRoot typedCurrentGroup))
                yield break;
        }

        /// <summary>
        /// Visits LatestUpdateCheck, then DatabaseType, then DatabaseVersion; a visitor that
        /// depends on order sees them in that sequence.
        /// </summary>
        public void VisitProperties(IHasGroupPath currentGroup, IBlipDataGroupPropertyVisitorDispatcher propertyVisitor,
                                    IBlipDataGroupPropertyVisitorDispatcherModelValues values)
        {
            if (!(currentGroup is GeoIPDatabaseStatusStatusRoot typedCurrentGroup))
                return;

            // LatestUpdateCheck goes through the DateTimeUTC-specific visit and lens rather than a
            // string one, so the visitor handles it with its DateTimeUTC method.
            propertyVisitor.VisitDateTimeUTCProperty<GeoIPDatabaseStatusStatusRoot>(currentGroup, typedCurrentGroup,
                                                                                    LensPropDateTimeUTC<GeoIPDatabaseStatusStatusRoot>.Create(typedCurrentGroup, "LatestUpdateCheck",
                                                                                                                                              () => typedCurrentGroup.LatestUpdateCheck.Value,
                                                                                                                                              (v) => typedCurrentGroup.LatestUpdateCheck.Update(v)),
                                                                                    values);
            // Both string properties use LensPropString; only the name and the closed-over
            // property differ between them.
            propertyVisitor.VisitStringProperty<GeoIPDatabaseStatusStatusRoot>(currentGroup, typedCurrentGroup,
                                                                               LensPropString<GeoIPDatabaseStatusStatusRoot>.Create(typedCurrentGroup, "DatabaseType",
                                                                                                                                    () => typedCurrentGroup.DatabaseType.Value,
                                                                                                                                    (v) => typedCurrentGroup.DatabaseType.Update(v)),
                                                                               values);
            // Last in the full visit; adding a property here also needs a matching branch in
            // VisitSpecificProperty below.
            propertyVisitor.VisitStringProperty<GeoIPDatabaseStatusStatusRoot>(currentGroup, typedCurrentGroup,
                                                                               LensPropString<GeoIPDatabaseStatusStatusRoot>.Create(typedCurrentGroup, "DatabaseVersion",
                                                                                                                                    () => typedCurrentGroup.DatabaseVersion.Value,
                                                                                                                                    (v) => typedCurrentGroup.DatabaseVersion.Update(v)),
                                                                               values);
        }

        /// <summary>
        /// Picks one of three names with an if/else chain, so at most one branch runs; a name
        /// matching none of them, such as "databasetype" differing only in case, leaves the visitor
        /// uncalled.
        /// </summary>
        public void VisitSpecificProperty(IHasGroupPath currentGroup, string propertyName, IBlipDataGroupPropertyVisitorDispatcher propertyVisitor,
                                          IBlipDataGroupPropertyVisitorDispatcherModelValues values)
        {
            if (!(currentGroup is GeoIPDatabaseStatusStatusRoot typedCurrentGroup))
                return;
            // Same string as the lens name above; renaming must touch both places.
            if (propertyName == "LatestUpdateCheck") {
                propertyVisitor.VisitDateTimeUTCProperty<GeoIPDatabaseStatusStatusRoot>(currentGroup, typedCurrentGroup,
                                                                                        LensPropDateTimeUTC<GeoIPDatabaseStatusStatusRoot>.Create(typedCurrentGroup, "LatestUpdateCheck",
                                                                                                                                                  () => typedCurrentGroup.LatestUpdateCheck.Value,
                                                                                                                                                  (v) => typedCurrentGroup.LatestUpdateCheck.Update(v)),
                                                                                        values);
            } else if (propertyName == "DatabaseType") {
                // Identical to the DatabaseType visit in VisitProperties, so the visitor cannot
                // tell which path reached it.
                propertyVisitor.VisitStringProperty<GeoIPDatabaseStatusStatusRoot>(currentGroup, typedCurrentGroup,
                                                                                   LensPropString<GeoIPDatabaseStatusStatusRoot>.Create(typedCurrentGroup, "DatabaseType",
                                                                                                                                        () => typedCurrentGroup.DatabaseType.Value,
                                                                                                                                        (v) => typedCurrentGroup.DatabaseType.Update(v)),
                                                                                   values);
            } else if (propertyName == "DatabaseVersion") {
                // Mirrors the DatabaseVersion visit in VisitProperties exactly, including the
                // values argument.
                propertyVisitor.VisitStringProperty<GeoIPDatabaseStatusStatusRoot>(currentGroup, typedCurrentGroup,
                                                                                   LensPropString<GeoIPDatabaseStatusStatusRoot>.Create(typedCurrentGroup, "DatabaseVersion",
                                                                                                                                        () => typedCurrentGroup.DatabaseVersion.Value,
                                                                                                                                        (v) => typedCurrentGroup.DatabaseVersion.Update(v)),
                                                                                   values);
            }
        }
    }

    #endregion


    #region StatusRootVisitorDispatcher for RelayLinkStatusRoot

    /// <summary>
    /// Dispatcher for RelayLinkStatusRoot, which exposes a single collection property and no
    /// subgroups.
    /// </summary>
    internal class RelayLinkStatusRootVisitorDispatcher : IBlipDataGroupVisitorDispatcher
    {
        /// <summary>
        /// Stateless singleton, like the other two dispatchers here.
        /// </summary>
        public static RelayLinkStatusRootVisitorDispatcher VisitorDispatcher { get; } = new RelayLinkStatusRootVisitorDispatcher();

        /// <summary>
        /// Always null: this root has no named subgroups, whether or not currentGroup is a
        /// RelayLinkStatusRoot.
        /// </summary>
        public (IHasGroupPath, IBlipDataGroupVisitorDispatcher)? FindSubGroup(IHasGroupPath currentGroup, string group)
        {
            if (!(currentGroup is RelayLinkStatusRoot typedCurrentGroup))
                return null;

            // A matching root still answers null for every name.
            return null;
        }

        /// <summary>
        /// Empty for every input, so enumeration finds no children below this root.
        /// </summary>
        public IEnumerable<(IHasGroupPath, IBlipDataGroupVisitorDispatcher)> EnumerateSubGroups(IHasGroupPath currentGroup)
        {
            if (!(currentGroup is RelayLinkStatusRoot typedCurrentGroup))
                yield break;
        }

        /// <summary>
        /// The full visit and the named visit below both come down to the same single call, since
        /// there is only one property.
        /// </summary>
        public void VisitProperties(IHasGroupPath currentGroup, IBlipDataGroupPropertyVisitorDispatcher propertyVisitor,
                                    IBlipDataGroupPropertyVisitorDispatcherModelValues values)
        {
            if (!(currentGroup is RelayLinkStatusRoot typedCurrentGroup))
                return;

            // RelayConnectedServers is typed with Guid as the collection's third argument; the
            // lens closes over this root, so its getter and setter act on this instance and no
            // other.
            propertyVisitor.VisitShapeKeyedCollectionProperty<RelayLinkStatusRoot, RelayConnectedServer, Guid>(currentGroup, typedCurrentGroup,
                                                                                                               LensPropShapeKeyedCollection<RelayLinkStatusRoot, RelayConnectedServer, Guid>.Create(typedCurrentGroup, "RelayConnectedServers",
                                                                                                                                                                                                                            () => typedCurrentGroup.RelayConnectedServers.Value,
                                                                                                                                                                                                                            (v) => typedCurrentGroup.RelayConnectedServers.Update(v)),
                                                                                                               values);
        }

        /// <summary>
        /// Only "RelayConnectedServers", matched exactly, reaches the visitor; every other name,
        /// and any group that is not a RelayLinkStatusRoot, returns without a call.
        /// </summary>
        public void VisitSpecificProperty(IHasGroupPath currentGroup, string propertyName, IBlipDataGroupPropertyVisitorDispatcher propertyVisitor,
                                          IBlipDataGroupPropertyVisitorDispatcherModelValues values)
        {
            if (!(currentGroup is RelayLinkStatusRoot typedCurrentGroup))
                return;
            // Must stay in step with the name passed to Create in VisitProperties.
            if (propertyName == "RelayConnectedServers") {
                propertyVisitor.VisitShapeKeyedCollectionProperty<RelayLinkStatusRoot, RelayConnectedServer, Guid>(currentGroup, typedCurrentGroup,
                                                                                                                   LensPropShapeKeyedCollection<RelayLinkStatusRoot, RelayConnectedServer, Guid>.Create(typedCurrentGroup, "RelayConnectedServers",
                                                                                                                                                                                                                                () => typedCurrentGroup.RelayConnectedServers.Value,
                                                                                                                                                                                                                                (v) => typedCurrentGroup.RelayConnectedServers.Update(v)),
                                                                                                                   values);
            }
        }
    }

    #endregion
}
