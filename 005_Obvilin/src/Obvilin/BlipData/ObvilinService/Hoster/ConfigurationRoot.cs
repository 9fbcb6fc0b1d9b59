/*
 * Top-level configuration group with two child groups, Settings and Requirements. It hands them
 * out through EnumerateChildren and is walked through ConfigurationRootVisitorDispatcher.
 */
#nullable enable
using System;
using System.Collections.Generic;
using Obvilin.Service.Shared.BlipData;

namespace Obvilin.BlipData.ObvilinService.Hoster {
    public class ConfigurationRoot: IBlipDataGroup {

        /// <summary>
        /// Both child names are excluded from serialization of this group, while the equality
        /// ignore list below is empty.
        /// </summary>
        IEnumerable<string> IBlipDataGroup.SerializationDoNotIncludeTheseProperties() {
            yield return "Settings";
            yield return "Requirements";

        }

        IEnumerable<string> IBlipDataGroup.EqualityIgnoreTheseProperties() => Array.Empty<string>();

        public SettingsConfigurationRoot Settings { get; }

        public RequirementsConfigurationRoot Requirements { get; }

        IEnumerable<IBlipDataGroup> IBlipDataGroup.EnumerateChildren() {
            yield return Settings;
            yield return Requirements;
        }

        IEnumerable<Type> IBlipDataGroup.RequiregenericTypesToPersistGroups() => Array.Empty<Type>();

        IBlipDataGroup IBlipDataGroup.CreateEmptyInstance() => new ConfigurationRoot();

        /// <summary>
        /// False tells callers that this group has no equality logic of its own.
        /// </summary>
        bool IBlipDataGroup.HasTypeSpecificEqualityImplementation => false;

        public IBlipDataGroupVisitorDispatcher VisitorDispatcher => ConfigurationRootVisitorDispatcher.VisitorDispatcher;
    }
}
