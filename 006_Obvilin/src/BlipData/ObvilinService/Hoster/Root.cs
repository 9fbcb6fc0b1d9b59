namespace Obvilin.BlipData.ObvilinService.Hoster
{
    using Obvilin.Service.Shared;
    using Obvilin.Service.Shared.BlipData;
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Represents an available blip data root.
    /// </summary>
    public class Root : IHasGroupPath
    {
        public Root()
        {
            this.Populate();
        }

        /// <summary>
        /// Gets the "Basic" item.
        /// </summary>
        public BasicRoot Basic { get; }

        /// <summary>
        /// Gets the "Configuration" item.
        /// </summary>
        public ConfigurationRoot Configuration { get; }

        /// <summary>
        /// Gets the "Status" item.
        /// </summary>
        public StatusRoot Status { get; }

        /// <summary>
        /// Gets the "Text" item.
        /// </summary>
        public TextRoot Text { get; }

        /// <summary>
        /// Gets the property path of the root object.
        /// </summary>
        GroupPath IHasGroupPath.GroupPath { get; } = GroupPath.Root;

        /// <summary>
        /// Enumerates sub items of the root object.
        /// </summary>
        IEnumerable<string> IHasGroupPath.EnumerateSubItems()
        {
            // These names follow the order in which EnumerateSubGroups yields the groups. When an
            // item is added or removed, change both lists at the same position.
            yield return "Basic";
            yield return "Configuration";
            yield return "Status";
            yield return "Text";
        }

        /// <summary>
        /// Enumerates properties of the root object.
        /// </summary>
        IEnumerable<string> IHasGroupPath.EnumerateProperties()
        {
            // The root holds only sub groups and has no properties of its own.
            return Array.Empty<string>();
        }

        /// <summary>
        /// Enumerates sub groups of the root object.
        /// </summary>
        IEnumerable<IHasGroupPath> IHasGroupPath.EnumerateSubGroups()
        {
            // The order matches EnumerateSubItems, so the n-th name pairs with the n-th group.
            yield return this.Basic;
            yield return this.Configuration;
            yield return this.Status;
            yield return this.Text;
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
            // This builds a new Root through the parameterless constructor. None of this
            // instance's sub groups are carried over.
            return new Root();
        }

        /// <summary>
        /// Gets a value that indicates whether the object group or any of its sub groups are
        /// allowed to be operated on during runtime setup (before environment was configured).
        /// </summary>
        bool IHasGroupPath.AllowedDuringSetup { get; } = false;

        /// <summary>
        /// Gets the visitor dispatcher for this group.
        /// </summary>
        public IBlipDataGroupVisitorDispatcher VisitorDispatcher => RootVisitorDispatcher.VisitorDispatcher;
    }
}
