namespace Obvilin.BlipData.ObvilinService.Hoster
{
    using Obvilin.Service.Shared;
    using Obvilin.Service.Shared.BlipData;
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Contains basic system environment properties.
    /// </summary>
    public class EnvironmentBasicRoot : IHasGroupPath
    {
        /// <summary>
        /// Gets the "OSPlatform" item.
        /// </summary>
        public BlipHostedValue<string> OSPlatform { get; }

        /// <summary>
        /// Gets the "OSVersion" item.
        /// </summary>
        public BlipHostedValue<string> OSVersion { get; }

        /// <summary>
        /// Gets the "OSArchitecture" item.
        /// </summary>
        public BlipHostedValue<string> OSArchitecture { get; }

        /// <summary>
        /// Gets the "OSDistributor" item.
        /// </summary>
        public BlipHostedValue<string> OSDistributor { get; }

        /// <summary>
        /// Gets the "OSRelease" item.
        /// </summary>
        public BlipHostedValue<string> OSRelease { get; }

        /// <summary>
        /// Gets the "TZID" item.
        /// </summary>
        public BlipHostedValue<string> TZID { get; }

        /// <summary>
        /// Gets the "CurrentUTCOffset" item.
        /// </summary>
        public BlipHostedValue<string> CurrentUTCOffset { get; }

        /// <summary>
        /// Gets the property path of the root object.
        /// </summary>
        GroupPath IHasGroupPath.GroupPath { get; } = GroupPath.Root;

        /// <summary>
        /// Enumerates sub items of the root object.
        /// </summary>
        IEnumerable<string> IHasGroupPath.EnumerateSubItems()
        {
            // AllowedDuringSetup is true here, so these values may be operated on before the
            // environment is configured. The group is a leaf: all seven items are values, and none
            // is a sub group.
            yield return "OSPlatform";
            yield return "OSVersion";
            yield return "OSArchitecture";
            yield return "OSDistributor";
            yield return "OSRelease";
            // TZID and CurrentUTCOffset are both held as strings. This group does not parse or
            // check their format.
            yield return "TZID";
            yield return "CurrentUTCOffset";
        }

        /// <summary>
        /// Enumerates properties of the root object.
        /// </summary>
        IEnumerable<string> IHasGroupPath.EnumerateProperties()
        {
            // This list must stay identical to EnumerateSubItems, with seven names in the same
            // spelling and order. A name present in only one list would make the item view and the
            // property view of this group disagree.
            yield return "OSPlatform";
            yield return "OSVersion";
            yield return "OSArchitecture";
            yield return "OSDistributor";
            yield return "OSRelease";
            yield return "TZID";
            yield return "CurrentUTCOffset";
        }

        /// <summary>
        /// Enumerates sub groups of the root object.
        /// </summary>
        IEnumerable<IHasGroupPath> IHasGroupPath.EnumerateSubGroups()
        {
            // This is a leaf group, so the empty sequence ends traversal here.
            return Array.Empty<IHasGroupPath>();
        }

        /// <summary>
        /// Enumerates related objects of the same group shape.
        /// </summary>
        IEnumerable<Type> IHasGroupPath.EnumerateRelatedShapes()
        {
            // No other types share this group shape.
            return Array.Empty<Type>();
        }

        /// <summary>
        /// Creates a clean instance of the same type with default data.
        /// </summary>
        IHasGroupPath IHasGroupPath.CreateClean()
        {
            // This builds a new instance through the parameterless constructor. No values are
            // carried over from this one.
            return new EnvironmentBasicRoot();
        }

        /// <summary>
        /// Gets a value that indicates whether the object group or any of its sub groups are
        /// allowed to be operated on during runtime setup (before environment was configured).
        /// </summary>
        bool IHasGroupPath.AllowedDuringSetup { get; } = true;

        /// <summary>
        /// Gets the visitor dispatcher for this group.
        /// </summary>
        public IBlipDataGroupVisitorDispatcher VisitorDispatcher => EnvironmentBasicRootVisitorDispatcher.VisitorDispatcher;
    }
}
