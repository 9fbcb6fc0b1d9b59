/*
 * Exposes two leaf groups, environment details and application details, to a generic group visitor
 * by naming each property and pairing that name with a getter and setter over the group's own
 * fields. A caller hands in a group as IHasGroupPath, and each dispatcher first checks its runtime
 * type; when the type does not match it does nothing, so passing the wrong group is silent rather
 * than an error. Neither group has children, so sub-group lookup and enumeration come back empty
 * and traversal stops here. Properties are offered either all at once, in a fixed order, or one at
 * a time by exact name. Each dispatcher is used through one shared static instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Obvilin.Service.Shared;
using Obvilin.Service.Shared.BlipData;
using Obvilin.BlipData.Common;

namespace Obvilin.BlipData.ObvilinService.Hoster
{
    /// <summary>
    /// Dispatcher for EnvironmentBasicRoot. It holds no fields, so the single shared instance can
    /// serve any number of groups.
    /// </summary>
    class EnvironmentBasicRootVisitorDispatcher
        : IBlipDataGroupVisitorDispatcher
    {
        /// <summary>
        /// Returns null for every name, because this group has no child groups; a null result here
        /// means no match for the given name.
        /// </summary>
        public (IHasGroupPath, IBlipDataGroupVisitorDispatcher)? FindSubGroup(IHasGroupPath currentGroup, string group)
        {
            return null;
        }

        /// <summary>
        /// Yields nothing in either branch: a matching group has no children, and any other group
        /// type also gets an empty sequence. Because this is an iterator, the type check runs only
        /// once enumeration begins, not when the method is called.
        /// </summary>
        public IEnumerable<(IHasGroupPath, IBlipDataGroupVisitorDispatcher)> EnumerateSubGroups(IHasGroupPath currentGroup)
        {
            if (currentGroup is EnvironmentBasicRoot g)
            {
                yield break;
            }
        }

        /// <summary>
        /// Offers all seven environment properties to the property visitor, one call each, in the
        /// order below, passing the same values object to every call. Each lens pairs the
        /// property's name with two delegates over g, so a read by the visitor fetches the current
        /// Value at that moment and a write goes through Update. A group of another type produces
        /// no calls.
        /// </summary>
        public void VisitProperties(IHasGroupPath currentGroup, IBlipDataGroupPropertyVisitorDispatcher propertyVisitor, IBlipDataGroupPropertyVisitorDispatcherModelValues values)
        {
            if (currentGroup is EnvironmentBasicRoot g)
            {
                // The name string given to each lens matches the name tested in
                // VisitSpecificProperty, so a property found by full traversal can be reached
                // again by name. Renaming it in one place without the other splits the two paths.
                propertyVisitor.VisitStringProperty(
                    currentGroup, g,
                    LensPropString<EnvironmentBasicRoot>.Create(
                        g,
                        "OSPlatform",
                        () => g.OSPlatform.Value,
                        (v) => g.OSPlatform.Update(v)),
                   values);
                propertyVisitor.VisitStringProperty(
                    currentGroup, g,
                    LensPropString<EnvironmentBasicRoot>.Create(
                        g,
                        "OSVersion",
                        () => g.OSVersion.Value,
                        (v) => g.OSVersion.Update(v)),
                   values);
                propertyVisitor.VisitStringProperty(
                    currentGroup, g,
                    LensPropString<EnvironmentBasicRoot>.Create(
                        g,
                        "OSArchitecture",
                        () => g.OSArchitecture.Value,
                        (v) => g.OSArchitecture.Update(v)),
                   values);
                propertyVisitor.VisitStringProperty(
                    currentGroup, g,
                    LensPropString<EnvironmentBasicRoot>.Create(
                        g,
                        "OSDistributor",
                        () => g.OSDistributor.Value,
                        (v) => g.OSDistributor.Update(v)),
                   values);
                propertyVisitor.VisitStringProperty(
                    currentGroup, g,
                    LensPropString<EnvironmentBasicRoot>.Create(
                        g,
                        "OSRelease",
                        () => g.OSRelease.Value,
                        (v) => g.OSRelease.Update(v)),
                   values);
                propertyVisitor.VisitStringProperty(
                    currentGroup, g,
                    LensPropString<EnvironmentBasicRoot>.Create(
                        g,
                        "TZID",
                        () => g.TZID.Value,
                        (v) => g.TZID.Update(v)),
                   values);
                // Last property in the sequence. A new property added to the group needs an entry
                // both here and in VisitSpecificProperty, or it will be reachable by only one of
                // the two paths.
                propertyVisitor.VisitStringProperty(
                    currentGroup, g,
                    LensPropString<EnvironmentBasicRoot>.Create(
                        g,
                        "CurrentUTCOffset",
                        () => g.CurrentUTCOffset.Value,
                        (v) => g.CurrentUTCOffset.Update(v)),
                   values);
            }
        }

        /// <summary>
        /// Visits at most one property. The name is compared with ==, which is ordinal and
        /// case-sensitive, so "tzid" matches nothing. An unknown name, or a group that is not
        /// EnvironmentBasicRoot, makes no call on the visitor and raises no error.
        /// </summary>
        public void VisitSpecificProperty(IHasGroupPath currentGroup, string propertyName, IBlipDataGroupPropertyVisitorDispatcher propertyVisitor, IBlipDataGroupPropertyVisitorDispatcherModelValues values)
        {
            if (currentGroup is EnvironmentBasicRoot g)
            {
                // Example: propertyName "OSRelease" fails the first four tests and produces
                // exactly one visitor call, with a lens named OSRelease.
                if (propertyName == "OSPlatform")
                {
                    propertyVisitor.VisitStringProperty(
                        currentGroup, g,
                        LensPropString<EnvironmentBasicRoot>.Create(
                            g,
                            "OSPlatform",
                            () => g.OSPlatform.Value,
                            (v) => g.OSPlatform.Update(v)),
                        values);
                }
                else if (propertyName == "OSVersion")
                {
                    propertyVisitor.VisitStringProperty(
                        currentGroup, g,
                        LensPropString<EnvironmentBasicRoot>.Create(
                            g,
                            "OSVersion",
                            () => g.OSVersion.Value,
                            (v) => g.OSVersion.Update(v)),
                        values);
                }
                else if (propertyName == "OSArchitecture")
                {
                    propertyVisitor.VisitStringProperty(
                        currentGroup, g,
                        LensPropString<EnvironmentBasicRoot>.Create(
                            g,
                            "OSArchitecture",
                            () => g.OSArchitecture.Value,
                            (v) => g.OSArchitecture.Update(v)),
                        values);
                }
                else if (propertyName == "OSDistributor")
                {
                    propertyVisitor.VisitStringProperty(
                        currentGroup, g,
                        LensPropString<EnvironmentBasicRoot>.Create(
                            g,
                            "OSDistributor",
                            () => g.OSDistributor.Value,
                            (v) => g.OSDistributor.Update(v)),
                        values);
                }
                else if (propertyName == "OSRelease")
                {
                    propertyVisitor.VisitStringProperty(
                        currentGroup, g,
                        LensPropString<EnvironmentBasicRoot>.Create(
                            g,
                            "OSRelease",
                            () => g.OSRelease.Value,
                            (v) => g.OSRelease.Update(v)),
                        values);
                }
                else if (propertyName == "TZID")
                {
                    propertyVisitor.VisitStringProperty(
                        currentGroup, g,
                        LensPropString<EnvironmentBasicRoot>.Create(
                            g,
                            "TZID",
                            () => g.TZID.Value,
                            (v) => g.TZID.Update(v)),
                        values);
                }
                else if (propertyName == "CurrentUTCOffset")
                {
                    propertyVisitor.VisitStringProperty(
                        currentGroup, g,
                        LensPropString<EnvironmentBasicRoot>.Create(
                            g,
                            "CurrentUTCOffset",
                            () => g.CurrentUTCOffset.Value,
                            (v) => g.CurrentUTCOffset.Update(v)),
                        values);
                }
            }
        }

        /// <summary>
        /// Shared instance. Because the class keeps no state, callers can reuse it for every
        /// EnvironmentBasicRoot instead of creating new dispatchers.
        /// </summary>
        public static EnvironmentBasicRootVisitorDispatcher VisitorDispatcher { get; } =
            new EnvironmentBasicRootVisitorDispatcher();
    }

    /// <summary>
    /// Dispatcher for ApplicationBasicRoot. It is built the same way as the environment dispatcher,
    /// but one of its properties holds a collection rather than a string.
    /// </summary>
    class ApplicationBasicRootVisitorDispatcher
        : IBlipDataGroupVisitorDispatcher
    {
        /// <summary>
        /// Returns null for every name, since this group has no child groups either.
        /// </summary>
        public (IHasGroupPath, IBlipDataGroupVisitorDispatcher)? FindSubGroup(IHasGroupPath currentGroup, string group)
        {
            return null;
        }

        /// <summary>
        /// Empty for every input, matching group or not, just like the environment dispatcher's
        /// enumeration.
        /// </summary>
        public IEnumerable<(IHasGroupPath, IBlipDataGroupVisitorDispatcher)> EnumerateSubGroups(IHasGroupPath currentGroup)
        {
            if (currentGroup is ApplicationBasicRoot g)
            {
                yield break;
            }
        }

        /// <summary>
        /// Offers the three string properties and then the initialization errors, four calls in
        /// that order, all sharing one values object.
        /// </summary>
        public void VisitProperties(IHasGroupPath currentGroup, IBlipDataGroupPropertyVisitorDispatcher propertyVisitor, IBlipDataGroupPropertyVisitorDispatcherModelValues values)
        {
            if (currentGroup is ApplicationBasicRoot g)
            {
                propertyVisitor.VisitStringProperty(
                    currentGroup, g,
                    LensPropString<ApplicationBasicRoot>.Create(
                        g,
                        "Version",
                        () => g.Version.Value,
                        (v) => g.Version.Update(v)),
                   values);
                propertyVisitor.VisitStringProperty(
                    currentGroup, g,
                    LensPropString<ApplicationBasicRoot>.Create(
                        g,
                        "Architecture",
                        () => g.Architecture.Value,
                        (v) => g.Architecture.Update(v)),
                   values);
                propertyVisitor.VisitStringProperty(
                    currentGroup, g,
                    LensPropString<ApplicationBasicRoot>.Create(
                        g,
                        "ApplicationID",
                        () => g.ApplicationID.Value,
                        (v) => g.ApplicationID.Update(v)),
                   values);
                // InitializationErrors goes to VisitShapeKeyedCollectionProperty rather than the
                // string visit. Its lens is typed with InitializationError as the item type and
                // string as the key type. The visitor reads the whole collection through one
                // getter and hands a whole collection value to Update through one setter.
                propertyVisitor.VisitShapeKeyedCollectionProperty(
                    currentGroup, g,
                    LensPropShapeKeyedCollection<ApplicationBasicRoot, InitializationError, string>.Create(
                        g,
                        "InitializationErrors",
                        () => g.InitializationErrors.Value,
                        (v) => g.InitializationErrors.Update(v)),
                   values);
            }
        }

        /// <summary>
        /// Uses the same exact-name matching as the environment dispatcher, over four names. Any
        /// other name, including an empty string, makes no call.
        /// </summary>
        public void VisitSpecificProperty(IHasGroupPath currentGroup, string propertyName, IBlipDataGroupPropertyVisitorDispatcher propertyVisitor, IBlipDataGroupPropertyVisitorDispatcherModelValues values)
        {
            if (currentGroup is ApplicationBasicRoot g)
            {
                if (propertyName == "Version")
                {
                    propertyVisitor.VisitStringProperty(
                        currentGroup, g,
                        LensPropString<ApplicationBasicRoot>.Create(
                            g,
                            "Version",
                            () => g.Version.Value,
                            (v) => g.Version.Update(v)),
                        values);
                }
                else if (propertyName == "Architecture")
                {
                    propertyVisitor.VisitStringProperty(
                        currentGroup, g,
                        LensPropString<ApplicationBasicRoot>.Create(
                            g,
                            "Architecture",
                            () => g.Architecture.Value,
                            (v) => g.Architecture.Update(v)),
                        values);
                }
                else if (propertyName == "ApplicationID")
                {
                    propertyVisitor.VisitStringProperty(
                        currentGroup, g,
                        LensPropString<ApplicationBasicRoot>.Create(
                            g,
                            "ApplicationID",
                            () => g.ApplicationID.Value,
                            (v) => g.ApplicationID.Update(v)),
                        values);
                }
                else if (propertyName == "InitializationErrors")
                {
                    // The collection property gets the same lens shape here as in VisitProperties.
                    // Reaching it by name or by full traversal therefore gives the visitor
                    // identical getters and setters.
                    propertyVisitor.VisitShapeKeyedCollectionProperty(
                        currentGroup, g,
                        LensPropShapeKeyedCollection<ApplicationBasicRoot, InitializationError, string>.Create(
                            g,
                            "InitializationErrors",
                            () => g.InitializationErrors.Value,
                            (v) => g.InitializationErrors.Update(v)),
                        values);
                }
            }
        }

        /// <summary>
        /// Shared stateless instance, reused for every ApplicationBasicRoot.
        /// </summary>
        public static ApplicationBasicRootVisitorDispatcher VisitorDispatcher { get; } =
            new ApplicationBasicRootVisitorDispatcher();
    }
}
