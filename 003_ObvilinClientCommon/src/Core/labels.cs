namespace Obvilin.ClientCommon.Core
{
    /// <summary>
    /// Texts of the Winlogon detector. No translation of them ships: each text is its own key.
    /// </summary>
    internal static class labels
    {
        public const string LogonDetector_LogonType10 = "LogonDetector_LogonType10";
        public const string LogonDetector_LogonType11 = "LogonDetector_LogonType11";
        public const string LogonDetector_LogonType2 = "LogonDetector_LogonType2";
        public const string LogonDetector_LogonType3 = "LogonDetector_LogonType3";
        public const string LogonDetector_LogonType4 = "LogonDetector_LogonType4";
        public const string LogonDetector_LogonType5 = "LogonDetector_LogonType5";
        public const string LogonDetector_LogonType7 = "LogonDetector_LogonType7";
        public const string LogonDetector_LogonType8 = "LogonDetector_LogonType8";
        public const string LogonDetector_LogonType9 = "LogonDetector_LogonType9";
        public const string LogonDetector_LogonTypeNum = "LogonDetector_LogonTypeNum";
        public const string LogonDetector_Rule_Name = "LogonDetector_Rule_Name";
        public const string LogonDetector_TypeName = "LogonDetector_TypeName";
        public const string LogonDetector_Type_Any_Logon = "LogonDetector_Type_Any_Logon";
        public const string ObservationInfoDomain = "ObservationInfoDomain";
        public const string ObservationInfoIPPort = "ObservationInfoIPPort";
        public const string ObservationInfoLogonType = "ObservationInfoLogonType";
        public const string Rule_Info_Accounts = "Rule_Info_Accounts";
        public const string Rule_Info_Domains = "Rule_Info_Domains";
        public const string Rule_Info_Logon_Types = "Rule_Info_Logon_Types";
    }
}
