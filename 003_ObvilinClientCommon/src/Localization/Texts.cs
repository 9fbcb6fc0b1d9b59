// Texts of this library's screens and models. No translation of them ships: each text is its own
// key (a property name stays the property name).

namespace Obvilin.ClientCommon
{
    internal static class localize
    {
        public const string ToolTip_LoadingLocation = "ToolTip_LoadingLocation";
        public const string ToolTip_LocalIP = "ToolTip_LocalIP";
        public const string Location_Unknown = "Location_Unknown";
    }

    internal static class Localize
    {
        internal static class Strings
        {
            public const string UIGeoIPIsLocating = "UIGeoIPIsLocating";
            public const string UIGeoIPNoInherentLocation = "UIGeoIPNoInherentLocation";
            public const string UIGeoIPMultipleLocations = "UIGeoIPMultipleLocations";
            public const string UIGeoIPUnknown = "UIGeoIPUnknown";
            public const string UIGeoIPThisRowHasNoResults = "UIGeoIPThisRowHasNoResults";
        }
    }
}

namespace Obvilin.ClientCommon.Specialized.Resources.Localizations
{
    internal static class Resources
    {
        public const string WinlogonType_interactivesession = "WinlogonType_interactivesession";
        public const string WinlogonType_networksession = "WinlogonType_networksession";
        public const string WinlogonType_batchsession = "WinlogonType_batchsession";
        public const string WinlogonType_systemsession = "WinlogonType_systemsession";
        public const string WinlogonType_unlocksession = "WinlogonType_unlocksession";
        public const string WinlogonType_networkcleartext = "WinlogonType_networkcleartext";
        public const string WinlogonType_newcredentialstolocate = "WinlogonType_newcredentialstolocate";
        public const string WinlogonType_remotesession = "WinlogonType_remotesession";
        public const string WinlogonType_cachedsession = "WinlogonType_cachedsession";
        public const string CommaSpacing = "CommaSpacing";
    }
}
