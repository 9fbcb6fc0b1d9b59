/*
 * Lets a visitor walk down from the Root group of the client data tree. It resolves a group path
 * to one of Root's four child groups together with the dispatcher that handles that child, or
 * lists all four in a fixed order. Property visits at this level do nothing, and one shared
 * instance serves every caller.
 */
using Obvilin.Service.Shared.BlipData;
using System.Collections.Generic;


namespace Obvilin.BlipData.ObvilinService.Client
{
    class RootVisitorDispatcher : IBlipDataGroupVisitorDispatcher
    {
        /// <summary>
        /// Matches the full dotted path, such as "Root.Status", not the bare child name. A
        /// currentGroup that is not a Root, or a path not listed here, falls through to null.
        /// </summary>
        public (Obvilin.Service.Shared.IHasGroupPath group, IBlipDataGroupVisitorDispatcher dispatcher)? FindSubGroup(Obvilin.Service.Shared.IHasGroupPath currentGroup, string group)
        {
            switch(currentGroup)
            {
                case Root c:
                {
                    switch(group)
                    {
                        case "Root.Basic": return (c.Basic, BasicRootVisitorDispatcher.VisitorDispatcher);
                        case "Root.Configuration": return (c.Configuration, ConfigurationRootVisitorDispatcher.VisitorDispatcher);
                        case "Root.Status": return (c.Status, StatusRootVisitorDispatcher.VisitorDispatcher);
                        case "Root.Text": return (c.Text, TextRootVisitorDispatcher.VisitorDispatcher);
                    }
                    break;
                }
            }
            return null;
        }
        /// <summary>
        /// Yields Basic, Configuration, Status and Text in that order. For any group other than a
        /// Root, the iterator yields nothing.
        /// </summary>
        public IEnumerable<(Obvilin.Service.Shared.IHasGroupPath group, IBlipDataGroupVisitorDispatcher dispatcher)> EnumerateSubGroups(Obvilin.Service.Shared.IHasGroupPath currentGroup)
        {
            switch(currentGroup)
            {
                case Root c:
                {
                    yield return (c.Basic, BasicRootVisitorDispatcher.VisitorDispatcher);
                    yield return (c.Configuration, ConfigurationRootVisitorDispatcher.VisitorDispatcher);
                    yield return (c.Status, StatusRootVisitorDispatcher.VisitorDispatcher);
                    yield return (c.Text, TextRootVisitorDispatcher.VisitorDispatcher);
                    break;
                }
            }
        }
        /// <summary>
        /// Left empty, so visiting properties on the root calls the property visitor zero times.
        /// The same holds for the specific-property visit below.
        /// </summary>
        public void VisitProperties(Obvilin.Service.Shared.IHasGroupPath currentGroup, IBlipDataGroupPropertyVisitorDispatcher propertyVisitor, IBlipDataGroupPropertyVisitorDispatcherModelValues values)
        {
        }
        public void VisitSpecificProperty(Obvilin.Service.Shared.IHasGroupPath currentGroup, string propertyName, IBlipDataGroupPropertyVisitorDispatcher propertyVisitor, IBlipDataGroupPropertyVisitorDispatcherModelValues values)
        {
        }
        public RootVisitorDispatcher() { }
        /// <summary>
        /// The dispatcher holds no fields, so one static instance can be shared by every caller.
        /// </summary>
        public static RootVisitorDispatcher VisitorDispatcher { get; } = new RootVisitorDispatcher();
    }
}
