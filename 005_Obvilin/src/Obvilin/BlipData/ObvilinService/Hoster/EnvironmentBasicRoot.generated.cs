#pragma warning disable CS1591
namespace Obvilin.BlipData.ObvilinService.Hoster
{
    /// <summary>
    /// Provides general information about the current environment the service is running in.
    /// </summary>
    public partial class EnvironmentBasicRoot : IBlipDataGroup
    {
        /// <hoster lens-name="os-platform">
        ///             Gets the current operating system platform.
        ///             More information: <see href="https://msdn.microsoft.com/de-de/library/System.Environment.OSVersion(v=VS.90).aspx"/>
        ///         </hoster>
        public global::Obvilin.Service.Shared.BlipData.BlipHostedValue<string> OSPlatform { get; }

        /// <hoster lens-name="os-version">
        ///             Gets the current operating system version of the platform.
        ///             More information: <see href="https://msdn.microsoft.com/de-de/library/System.Environment.OSVersion(v=VS.90).aspx"/>
        ///         </hoster>
        public global::Obvilin.Service.Shared.BlipData.BlipHostedValue<string> OSVersion { get; }

        /// <hoster lens-name="os-architecture">
        ///             Gets the current operating system architecture.
        ///             More information: <see href="https://msdn.microsoft.com/de-de/library/System.Runtime.InteropServices.RuntimeInformation.OSArchitecture(v=vs.110).aspx"/>
        ///         </hoster>
        public global::Obvilin.Service.Shared.BlipData.BlipHostedValue<string> OSArchitecture { get; }

        /// <hoster lens-name="os-distributor">
        ///             Tries to get the operating system vendor
        ///         </hoster>
        public global::Obvilin.Service.Shared.BlipData.BlipHostedValue<string> OSDistributor { get; }

        /// <hoster lens-name="os-release">
        ///             Tries to get the operating system release
        ///         </hoster>
        public global::Obvilin.Service.Shared.BlipData.BlipHostedValue<string> OSRelease { get; }

        /// <hoster lens-name="tz-id">
        ///             Identifier of the currently active time zone.
        ///         </hoster>
        public global::Obvilin.Service.Shared.BlipData.BlipHostedValue<string> TZID { get; }

        /// <hoster lens-name="current-utc-offset">
        ///             Current UTC offset.
        ///         </hoster>
        public global::Obvilin.Service.Shared.BlipData.BlipHostedValue<string> CurrentUTCOffset { get; }
        /// <summary>
        /// Lists the same seven names in the same order as the next member; a property added or
        /// renamed must change both lists and the dispatcher together.
        /// </summary>
        global::System.Collections.Generic.IEnumerable<string> IBlipDataGroup.__n1dc3efbfa278faa09a73df68()
        {
            // Names come from the string table by key, so each key must match the one the
            // dispatcher uses for the same property.
            yield return StringTable.GetPropertyName(-1584586326);
            yield return StringTable.GetPropertyName(-1584586315);
            yield return StringTable.GetPropertyName(-1584586363);
            yield return StringTable.GetPropertyName(-1584586352);
            yield return StringTable.GetPropertyName(-1584586372);
            yield return StringTable.GetPropertyName(-1584586420);
            yield return StringTable.GetPropertyName(-1584586431);
        }
        global::System.Collections.Generic.IEnumerable<string> IBlipDataGroup.__n6147b746d11eb4b2c5105366()
        {
            yield return StringTable.GetPropertyName(-1584586326);
            yield return StringTable.GetPropertyName(-1584586315);
            yield return StringTable.GetPropertyName(-1584586363);
            yield return StringTable.GetPropertyName(-1584586352);
            yield return StringTable.GetPropertyName(-1584586372);
            yield return StringTable.GetPropertyName(-1584586420);
            yield return StringTable.GetPropertyName(-1584586431);
        }
        /// <summary>
        /// A leaf group: it has no child groups and no child group types, so the tree stops here.
        /// </summary>
        global::System.Collections.Generic.IEnumerable<IBlipDataGroup> IBlipDataGroup.__ne9715498a7b4160fc634457c()
        {
            return global::System.Array.Empty<IBlipDataGroup>();
        }
        global::System.Collections.Generic.IEnumerable<global::System.Type> IBlipDataGroup.__ncabbbc41b8cc056239026c1d()
        {
            return global::System.Array.Empty<global::System.Type>();
        }
        IBlipDataGroup IBlipDataGroup.__n05d4a86eda600564a100ec52()
        {
            // Returns a fresh, separate instance each call rather than this one, so the caller
            // never shares state with the current group.
            return new EnvironmentBasicRoot();
        }
        /// <summary>
        /// Always true for this group; nothing here depends on the current values.
        /// </summary>
        bool IBlipDataGroup.__n6b7886a3dc098abe103c1de2()
        {
            return true;
        }
        /// <inheritdoc />
        public global::Obvilin.Service.Shared.BlipData.IBlipDataGroupVisitorDispatcher VisitorDispatcher
        {
            // Every instance hands out the same shared dispatcher, which keeps no per-group state
            // and receives the group on each call.
            get
            {
                return EnvironmentBasicRootVisitorDispatcher.VisitorDispatcher;
            }
        }
    }
}
#pragma warning restore CS1591
