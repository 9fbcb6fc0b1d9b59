/*
 * Defines a data group holding two string-keyed collections and a dispatcher that exposes them to
 * property visitors. The group reports the same two property names as both its properties and its
 * stored properties, has no subgroups, and lists the two element types as its shape types. The
 * dispatcher is a single shared instance with no fields. For each collection it checks that the
 * group has the right runtime type, then builds a lens whose getter reads the collection's Value
 * and whose setter calls Update, and passes that lens to the visitor. VisitProperties visits both
 * collections in a fixed order, and VisitSpecificProperty visits only the one whose name matches.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using Obvilin.Service.Shared.BlipData;

namespace Obvilin.BlipData.ObvilinService.Hoster
{
    public class IPInfoStatusRoot : IBlipDataGroup
    {
        /// <summary>
        /// The property has no setter, so the dispatcher's lenses change contents only through
        /// Update.
        /// </summary>
        public BlipHostedKeyedCollection<Common.LatestIPObservation, string> LatestIPObservations { get; }

        public BlipHostedKeyedCollection<Common.PardonInfo, string> PardonInfo { get; }

        IEnumerable<string> IBlipDataGroup.GetPropertyNames()
        {
            // The ids are listed in the same order as in GetStoredPropertyNames and in the
            // dispatcher's visit order, and each name is fetched from StringTable every time the
            // sequence is enumerated.
            yield return StringTable.GetPropertyName(-1584586571);
            yield return StringTable.GetPropertyName(-1584584634);
        }

        IEnumerable<string> IBlipDataGroup.GetStoredPropertyNames()
        {
            yield return StringTable.GetPropertyName(-1584586571);
            yield return StringTable.GetPropertyName(-1584584634);
        }

        /// <summary>
        /// There are no subgroups, which matches FindSubGroup returning null and EnumerateSubGroups
        /// yielding nothing.
        /// </summary>
        IEnumerable<IBlipDataGroup> IBlipDataGroup.GetSubGroups() => Array.Empty<IBlipDataGroup>();

        IEnumerable<Type> IBlipDataGroup.GetShapeTypes()
        {
            yield return typeof(Common.LatestIPObservation);
            yield return typeof(Common.PardonInfo);
        }

        IBlipDataGroup IBlipDataGroup.CreateEmpty() => new IPInfoStatusRoot();

        bool IBlipDataGroup.IsCollectionGroup => false;

        public IBlipDataGroupVisitorDispatcher VisitorDispatcher => IPInfoStatusRootVisitorDispatcher.VisitorDispatcher;
    }

    internal class IPInfoStatusRootVisitorDispatcher : IBlipDataGroupVisitorDispatcher
    {
        /// <summary>
        /// The dispatcher holds no fields, so one instance serves every IPInfoStatusRoot.
        /// </summary>
        public static IPInfoStatusRootVisitorDispatcher VisitorDispatcher { get; } = new IPInfoStatusRootVisitorDispatcher();

        public (IBlipDataGroup, IBlipDataGroupVisitorDispatcher)? FindSubGroup(IBlipDataGroup currentGroup, string group)
        {
            // The result is null whatever name is asked for, because this group has no subgroups.
            return null;
        }

        public IEnumerable<(IBlipDataGroup, IBlipDataGroupVisitorDispatcher)> EnumerateSubGroups(IBlipDataGroup currentGroup)
        {
            yield break;
        }

        public void VisitProperties(IBlipDataGroup currentGroup, IBlipDataGroupPropertyVisitorDispatcher propertyVisitor, IBlipDataGroupPropertyVisitorDispatcherModelValues? values)
        {
            // If the group is of any other type, the cast gives null and the method visits
            // nothing.
            var group = currentGroup as IPInfoStatusRoot;
            if (group != null)
            {
                // Visiting LatestIPObservations before PardonInfo matches the order of
                // GetPropertyNames.
                propertyVisitor.VisitShapeKeyedCollectionProperty<IPInfoStatusRoot, Common.LatestIPObservation, string>(currentGroup, group,
                    LensPropShapeKeyedCollection<IPInfoStatusRoot, Common.LatestIPObservation, string>.Create(group, StringTable.GetPropertyName(-1584586571),
                        () => group.LatestIPObservations.Value,
                        v => group.LatestIPObservations.Update(v)), values);
                propertyVisitor.VisitShapeKeyedCollectionProperty<IPInfoStatusRoot, Common.PardonInfo, string>(currentGroup, group,
                    LensPropShapeKeyedCollection<IPInfoStatusRoot, Common.PardonInfo, string>.Create(group, StringTable.GetPropertyName(-1584584634),
                        () => group.PardonInfo.Value,
                        v => group.PardonInfo.Update(v)), values);
            }
        }

        public void VisitSpecificProperty(IBlipDataGroup currentGroup, string propertyName, IBlipDataGroupPropertyVisitorDispatcher propertyVisitor, IBlipDataGroupPropertyVisitorDispatcherModelValues? values)
        {
            var group = currentGroup as IPInfoStatusRoot;
            if (group != null)
            {
                // The names are compared with ==, which is an ordinal, case-sensitive match, and a
                // name that matches neither property visits nothing.
                if (propertyName == StringTable.GetPropertyName(-1584586571))
                {
                    propertyVisitor.VisitShapeKeyedCollectionProperty<IPInfoStatusRoot, Common.LatestIPObservation, string>(currentGroup, group,
                        LensPropShapeKeyedCollection<IPInfoStatusRoot, Common.LatestIPObservation, string>.Create(group, StringTable.GetPropertyName(-1584586571),
                            () => group.LatestIPObservations.Value,
                            v => group.LatestIPObservations.Update(v)), values);
                    // The early return stops the second name check from running after a match.
                    return;
                }
                if (propertyName == StringTable.GetPropertyName(-1584584634))
                {
                    propertyVisitor.VisitShapeKeyedCollectionProperty<IPInfoStatusRoot, Common.PardonInfo, string>(currentGroup, group,
                        LensPropShapeKeyedCollection<IPInfoStatusRoot, Common.PardonInfo, string>.Create(group, StringTable.GetPropertyName(-1584584634),
                            () => group.PardonInfo.Value,
                            v => group.PardonInfo.Update(v)), values);
                    return;
                }
            }
        }
    }
}
