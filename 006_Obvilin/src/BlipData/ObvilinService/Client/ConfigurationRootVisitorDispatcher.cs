/*
 * Routes a visitor from a ConfigurationRoot group to its two child groups, Settings and
 * Requirements. Each child is paired with the shared dispatcher for its type, so the traversal can
 * carry on into it. Lookup goes by full dotted path, and enumeration gives both children in a
 * fixed order. The group passes no properties of its own to the visitor.
 */
namespace Obvilin.BlipData.ObvilinService.Client
{
    internal class ConfigurationRootVisitorDispatcher : Obvilin.Service.Shared.BlipData.IBlipDataGroupVisitorDispatcher
    {
        /// <summary>
        /// The class has no fields, so this one shared instance can serve every traversal.
        /// </summary>
        public static ConfigurationRootVisitorDispatcher VisitorDispatcher { get; } = new ConfigurationRootVisitorDispatcher();

        public System.Nullable<System.ValueTuple<Obvilin.Service.Shared.IHasGroupPath, Obvilin.Service.Shared.BlipData.IBlipDataGroupVisitorDispatcher>> FindSubGroup(Obvilin.Service.Shared.IHasGroupPath currentGroup, string group)
        {
            // Any other group type, null included, matches no type pattern and falls to the outer
            // default, which returns a null result rather than throwing.
            switch (currentGroup)
            {
                case ConfigurationRoot g:
                    // The full path must match exactly and case-sensitively.
                    // "Root.Configuration.Settings" finds Settings, while "Settings" or
                    // "root.configuration.settings" falls to default and returns null.
                    switch (group)
                    {
                        case "Root.Configuration.Settings":
                            return new System.ValueTuple<Obvilin.Service.Shared.IHasGroupPath, Obvilin.Service.Shared.BlipData.IBlipDataGroupVisitorDispatcher>(g.Settings, SettingsConfigurationRootVisitorDispatcher.VisitorDispatcher);
                        case "Root.Configuration.Requirements":
                            return new System.ValueTuple<Obvilin.Service.Shared.IHasGroupPath, Obvilin.Service.Shared.BlipData.IBlipDataGroupVisitorDispatcher>(g.Requirements, RequirementsConfigurationRootVisitorDispatcher.VisitorDispatcher);
                        default:
                            return default;
                    }
                default:
                    return default;
            }
        }

        public System.Collections.Generic.IEnumerable<System.ValueTuple<Obvilin.Service.Shared.IHasGroupPath, Obvilin.Service.Shared.BlipData.IBlipDataGroupVisitorDispatcher>> EnumerateSubGroups(Obvilin.Service.Shared.IHasGroupPath currentGroup)
        {
            switch (currentGroup)
            {
                // Settings is yielded before Requirements. Any other group type matches no case,
                // so the iterator ends with an empty sequence.
                case ConfigurationRoot g:
                    yield return new System.ValueTuple<Obvilin.Service.Shared.IHasGroupPath, Obvilin.Service.Shared.BlipData.IBlipDataGroupVisitorDispatcher>(g.Settings, SettingsConfigurationRootVisitorDispatcher.VisitorDispatcher);
                    yield return new System.ValueTuple<Obvilin.Service.Shared.IHasGroupPath, Obvilin.Service.Shared.BlipData.IBlipDataGroupVisitorDispatcher>(g.Requirements, RequirementsConfigurationRootVisitorDispatcher.VisitorDispatcher);
                    break;
            }
        }

        /// <summary>
        /// Only subgroups are dispatched for ConfigurationRoot, so both property visits return
        /// without calling the visitor.
        /// </summary>
        public void VisitProperties(Obvilin.Service.Shared.IHasGroupPath currentGroup, Obvilin.Service.Shared.BlipData.IBlipDataGroupPropertyVisitorDispatcher propertyVisitor, Obvilin.Service.Shared.BlipData.IBlipDataGroupPropertyVisitorDispatcherModelValues values)
        {
        }

        public void VisitSpecificProperty(Obvilin.Service.Shared.IHasGroupPath currentGroup, string propertyName, Obvilin.Service.Shared.BlipData.IBlipDataGroupPropertyVisitorDispatcher propertyVisitor, Obvilin.Service.Shared.BlipData.IBlipDataGroupPropertyVisitorDispatcherModelValues values)
        {
        }
    }
}
