namespace Obvilin.ClientCommon.Core
{
    internal static class Constants
    {
        public const string WinlogonDetector = DetectorTypes.WinlogonDetector;
        public const string WinlogonObservation = DetectorObservationConstants.WinlogonObservationType;
    }

    /// <summary>
    /// Observation types of the detectors in this library, as the archive stores them.
    /// </summary>
    internal static class WinRDPRDSLogonObservationHelper
    {
        public const string ObservationType = DetectorObservationConstants.WinlogonObservationType;
    }

    internal static class SQLLogonObservationHelper
    {
        public const string ObservationType = DetectorObservationConstants.SqllogonObservationType;
    }

    internal static class SMTPExchangeObservationHelper
    {
        public const string ObservationType = DetectorObservationConstants.SMTPExchangeObservationType;
    }
}
