namespace Obvilin.ClientCommon.Core
{
    /// <summary>
    /// Texts of the RDP event-log correlator. No resource of them ships: log and task texts are
    /// their own key. The event-log path, query and XML names are those of the RdpCoreTS log.
    /// </summary>
    internal static class Strings
    {
        internal static class Get
        {
            public const string PairingLookingForFailure = "PairingLookingForFailure";
            public const string PairingLookingForSuccess = "PairingLookingForSuccess";
            public const string QueryString_RDS_RdpCoreTS = "*[System[Provider[@Name='Microsoft-Windows-RemoteDesktopServices-RdpCoreTS']]]";
            public const string RepeatingTask_RDPCorrelator2012EventLog_pairing = "RepeatingTask_RDPCorrelator2012EventLog_pairing";
            public const string RepeatingTask_RDPCorrelator2012EventLog_pairing_code = "RepeatingTask_RDPCorrelator2012EventLog_pairing_code";
            public const string XML_EventElement_Data = "Data";
            public const string XML_EventElement_EventData = "EventData";
            public const string XML_EventElement_EventData_Data_propertyname = "Name";
            public const string XML_EventNamespace = "http://schemas.microsoft.com/win/2004/08/events/event";
            public const string clientIpKey = "ClientIP";
            public const string path_Microsoft_Windows_RemoteDesktopServices_RdpCoreTS_Operational = "Microsoft-Windows-RemoteDesktopServices-RdpCoreTS/Operational";
            public const string rdgIpKey = "IPString";
            public const string wLog_RDPCorrelator2012EventLog_Pairinglogic_Asked = "wLog_RDPCorrelator2012EventLog_Pairinglogic_Asked";
            public const string wLog_RDPCorrelator2012EventLog_Pairinglogic_FAILURE_single = "wLog_RDPCorrelator2012EventLog_Pairinglogic_FAILURE_single";
            public const string wLog_RDPCorrelator2012EventLog_Pairinglogic_FAILURE_with_many = "wLog_RDPCorrelator2012EventLog_Pairinglogic_FAILURE_with_many";
            public const string wLog_RDPCorrelator2012EventLog_Pairinglogic_KNOWN_FAILURE_many = "wLog_RDPCorrelator2012EventLog_Pairinglogic_KNOWN_FAILURE_many";
            public const string wLog_RDPCorrelator2012EventLog_Pairinglogic_KNOWN_FAILURE_single = "wLog_RDPCorrelator2012EventLog_Pairinglogic_KNOWN_FAILURE_single";
            public const string wLog_RDPCorrelator2012EventLog_Pairinglogic_KNOWN_SUCCESS_many = "wLog_RDPCorrelator2012EventLog_Pairinglogic_KNOWN_SUCCESS_many";
            public const string wLog_RDPCorrelator2012EventLog_Pairinglogic_KNOWN_SUCCESS_single = "wLog_RDPCorrelator2012EventLog_Pairinglogic_KNOWN_SUCCESS_single";
            public const string wLog_RDPCorrelator2012EventLog_Pairinglogic_KNOWN_failure = "wLog_RDPCorrelator2012EventLog_Pairinglogic_KNOWN_failure";
            public const string wLog_RDPCorrelator2012EventLog_Pairinglogic_Removed_and_Continuing = "wLog_RDPCorrelator2012EventLog_Pairinglogic_Removed_and_Continuing";
            public const string wLog_RDPCorrelator2012EventLog_Pairinglogic_TooEarly = "wLog_RDPCorrelator2012EventLog_Pairinglogic_TooEarly";
            public const string wLog_RDPCorrelator2012EventLog_Pairinglogic_Unknown1 = "wLog_RDPCorrelator2012EventLog_Pairinglogic_Unknown1";
            public const string wLog_RDPCorrelator2012EventLog_Pairinglogic_Unknown2 = "wLog_RDPCorrelator2012EventLog_Pairinglogic_Unknown2";
            public const string wLog_RDPCorrelator2012EventLog_Pairinglogic_Unknown3 = "wLog_RDPCorrelator2012EventLog_Pairinglogic_Unknown3";
            public const string wLog_RDPCorrelator2012EventLog_Pairinglogic_Unknown3_separator = "wLog_RDPCorrelator2012EventLog_Pairinglogic_Unknown3_separator";
            public const string wLog_RDPCorrelator2012EventLog_Pairinglogic_assumed_success_no_event = "wLog_RDPCorrelator2012EventLog_Pairinglogic_assumed_success_no_event";
            public const string wLog_RDPCorrelator2012EventLog_Pairinglogic_fail_no_event = "wLog_RDPCorrelator2012EventLog_Pairinglogic_fail_no_event";
            public const string wLog_RDPCorrelator2012EventLog_Pairinglogic_forjob = "wLog_RDPCorrelator2012EventLog_Pairinglogic_forjob";
            public const string wLog_RDPCorrelator2012EventLog_WatcherRDS_event = "wLog_RDPCorrelator2012EventLog_WatcherRDS_event";
            public const string wLog_RDPCorrelator2012EventLog_WatcherRDS_event_exception = "wLog_RDPCorrelator2012EventLog_WatcherRDS_event_exception";
        }
    }
}
