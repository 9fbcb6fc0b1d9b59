namespace Obvilin.Client
{
    using System;
    using Obvilin.Client;
    using Obvilin.Client.LocalDatabase;
    using Obvilin.ClientCommon.WPF;
    using ArchiveData = Obvilin.ClientCommon.WPF.ArchiveData;

    /// <summary>
    /// Maps Winlogon observations to detector log rows and rebuilds them from archive data.
    /// </summary>
    internal class WinlogonDetectorBaseObservationConverter : IObservationConverter<WinlogonObservation>
    {
        /// <summary>
        /// Each conversion gets a fresh ID, so converting the same observation twice makes two
        /// rows; a missing IP is stored as an empty string.
        /// </summary>
        public DetectorLog ConvertObservationToDetectorLog(WinlogonObservation observation)
        {
            return new DetectorLog
            {
                DetectorLogID = Guid.NewGuid(),
                Success = observation.IsSuccess,
                Account = observation.TargetUserName,
                Domain = observation.TargetDomainName,
                FromIPAddress = observation.IPAddress == null ? "" : observation.IPAddress.ToString(),
                LogTime = observation.TimeCreated,
                DetectorType = "Winlogon",
                WinlogonLogonType = observation.LogonType,
            };
        }

        public WinlogonObservation ConvertArchiveDataToObservation(ArchiveData archiveData)
        {
            return new WinlogonObservation(archiveData);
        }
    }
}
