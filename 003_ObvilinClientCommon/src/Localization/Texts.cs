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

namespace Obvilin.ClientCommon.Translations
{
    internal static class Translation
    {
        internal static class Strings
        {
            /// <summary>
            /// A date format, not a text.
            /// </summary>
            public const string LiveRules_DateFormat = "yyyy-MM-dd HH:mm:ss";
            public const string LiveRules_GBL = "LiveRules_GBL";
            public const string LiveRules_UntilPrefix = "LiveRules_UntilPrefix";
            public const string Entry_Country = "Entry_Country";
            public const string Entry_SP = "Entry_SP";
            public const string Entry_IB = "Entry_IB";
        }
    }
}

namespace Obvilin.ClientCommon.Core
{
    public static class CommonStringDb
    {
        public const string Tree = "Tree";
        public const string TwoLevels = "TwoLevels";
        public const string Flat = "Flat";
        public const string PickedCountriesLabel = "PickedCountriesLabel";
        public const string CountryCount0 = "CountryCount0";
        public const string CountryCount1 = "CountryCount1";
        public const string CountryCountN = "CountryCountN";
        /// <summary>
        /// A property name.
        /// </summary>
        public const string SelectedCountryCodes = "SelectedCountryCodes";
    }
}

namespace Obvilin.ClientCommon
{
    internal static class Localization
    {
        public const string Picker_GeoIPOverrideEditor_BadIPRange = "Picker_GeoIPOverrideEditor_BadIPRange";
        public const string Picker_GeoIPOverrideEditor_BadIPRange_AlreadyAdded = "Picker_GeoIPOverrideEditor_BadIPRange_AlreadyAdded";
        public const string Picker_GeoIPOverrideEditor_BadIPRange_Conflicts = "Picker_GeoIPOverrideEditor_BadIPRange_Conflicts";
        public const string Picker_GeoIPOverrideEditor_DatabaseInfo_NoInformation = "Picker_GeoIPOverrideEditor_DatabaseInfo_NoInformation";
        public const string Picker_GeoIPOverrideEditor_StatusMessage = "Picker_GeoIPOverrideEditor_StatusMessage";
        public const string Picker_GeoIPOverrideEditor_Delete_MessageBox_Question = "Picker_GeoIPOverrideEditor_Delete_MessageBox_Question";
        public const string Picker_GeoIPOverrideEditor_Delete_MessageBox_QuestionSingle = "Picker_GeoIPOverrideEditor_Delete_MessageBox_QuestionSingle";
        public const string Picker_GeoIPOverrideEditor_Delete_MessageBox_Caption = "Picker_GeoIPOverrideEditor_Delete_MessageBox_Caption";
    }
}

namespace Obvilin.Client.Common
{
    internal static class CommonStrings
    {
        public const string DetectorRuleEditor_StatusBarTextRuleCount_1Number2Rule3Rules4Found = "DetectorRuleEditor_StatusBarTextRuleCount_1Number2Rule3Rules4Found";
        public const string DetectorRuleEditor_Text_LabelExplainText_CountryMeta = "DetectorRuleEditor_Text_LabelExplainText_CountryMeta";
        public const string DetectorRuleEditor_Text_LabelExplainText_Detector1 = "DetectorRuleEditor_Text_LabelExplainText_Detector1";
        public const string DetectorRuleEditor_Text_LabelExplainText_Detector2 = "DetectorRuleEditor_Text_LabelExplainText_Detector2";
        public const string DetectorRuleEditor_UsageWarning = "DetectorRuleEditor_UsageWarning";
    }
}

namespace Obvilin.ClientCommon.WPF.Resources
{
    internal static class WPFResources
    {
        /// <summary>
        /// The name the rule editor's texts are looked up under (UIStringsHelper's resource name).
        /// </summary>
        public const string ResourceManager = "Obvilin.ClientCommon.WPF.Resources.WPFResources";
    }
}

namespace Obvilin.ClientCommon.Signatures
{
    /// <summary>
    /// The signature detector (a provider, not part of this library), which the access log leaves
    /// out of its condition menu.
    /// </summary>
    internal static class SignaturesConstants
    {
        public const string DetectorType = "Signatures";
    }
}
