namespace Obvilin.BlipData.ObvilinService.Hoster
{
    using Obvilin.Service.Shared;
    using Obvilin.Service.Shared.BlipData;
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Represents a root that contains basic properties of the node
    /// which the system has to know but the user can not configure.
    /// </summary>
    public class BasicRoot : IHasGroupPath
    {
        /// <summary>
        /// Gets the "Environment" item.
        /// </summary>
        public EnvironmentBasicRoot Environment { get; }

        /// <summary>
        /// Gets the "Application" item.
        /// </summary>
        public ApplicationBasicRoot Application { get; }

        /// <summary>
        /// Gets the "Operations" item.
        /// </summary>
        public OperationsBasicRoot Operations { get; }

        /// <summary>
        /// Gets the "License" item.
        /// </summary>
        public LicenseBasicRoot License { get; }

        /// <summary>
        /// Gets the "NodeIdentity" item.
        /// </summary>
        public NodeIdentityBasicRoot NodeIdentity { get; }

        /// <summary>
        /// Gets the "NodeEnvironment" item.
        /// </summary>
        public NodeEnvironmentBasicRoot NodeEnvironment { get; }

        public NodeIdentityExtraInformationBasicRoot NodeIdentityExtraInformation { get; }

        /// <summary>
        /// Gets the property path of the root object.
        /// </summary>
        GroupPath IHasGroupPath.GroupPath { get; } = GroupPath.Root;

        /// <summary>
        /// Enumerates sub items of the root object.
        /// </summary>
        IEnumerable<string> IHasGroupPath.EnumerateSubItems()
        {
            // There are seven item names, in the same order that EnumerateSubGroups yields the
            // matching groups. A name added here needs its group added there at the same position,
            // or the two lists pair up wrongly.
            yield return "Environment";
            yield return "Application";
            yield return "Operations";
            yield return "License";
            yield return "NodeIdentity";
            yield return "NodeEnvironment";
            yield return "NodeIdentityExtraInformation";
        }

        /// <summary>
        /// Enumerates properties of the root object.
        /// </summary>
        IEnumerable<string> IHasGroupPath.EnumerateProperties()
        {
            // This group has only sub groups. The node facts are held in the child groups, not on
            // this group.
            return Array.Empty<string>();
        }

        /// <summary>
        /// Enumerates sub groups of the root object.
        /// </summary>
        IEnumerable<IHasGroupPath> IHasGroupPath.EnumerateSubGroups()
        {
            // Callers can pair names and groups by index: for example, index 4 is "NodeIdentity"
            // in EnumerateSubItems and NodeIdentity here.
            yield return this.Environment;
            yield return this.Application;
            yield return this.Operations;
            yield return this.License;
            yield return this.NodeIdentity;
            yield return this.NodeEnvironment;
            yield return this.NodeIdentityExtraInformation;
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
            // This builds a new instance through the parameterless constructor. Nothing is copied
            // from this one.
            return new BasicRoot();
        }

        /// <summary>
        /// Gets a value that indicates whether the object group or any of its sub groups are
        /// allowed to be operated on during runtime setup (before environment was configured).
        /// </summary>
        bool IHasGroupPath.AllowedDuringSetup { get; } = false;

        /// <summary>
        /// Gets the visitor dispatcher for this group.
        /// </summary>
        public IBlipDataGroupVisitorDispatcher VisitorDispatcher => BasicRootVisitorDispatcher.VisitorDispatcher;
    }
}
