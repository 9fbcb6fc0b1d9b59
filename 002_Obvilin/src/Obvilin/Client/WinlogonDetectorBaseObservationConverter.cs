/*
 * Turns a Winlogon observation into a DetectorLog row with a new GUID and the fixed detector type
 * "Winlogon". It also rebuilds an observation from its archived form.
 */
namespace Obvilin.Client
{
    using System;
    using Obvilin.Client;
    using Obvilin.Client.LocalDatabase;
    using Obvilin.ClientCommon.WPF;
    using ArchiveData = Obvilin.ClientCommon.WPF.ArchiveData;

    internal class WinlogonDetectorBaseObservationConverter : IObservationConverter<WinlogonObservation>
    {
        public DetectorLog ConvertObservationToDetectorLog(WinlogonObservation observation)
        {
            return new DetectorLog
            {
                DetectorLogID = Guid.NewGuid(),
                Success = observation.IsSuccess,
                Account = observation.GetTargetUserName(),
                Domain = observation.GetTargetDomainName(),
                FromIPAddress = observation.GetIPAddress() == null ? "" : observation.GetIPAddress().ToString(),
                LogTime = observation.GetTimeCreated(),
                DetectorType = "Winlogon",
                WinlogonLogonType = observation.GetLogonType(),
            };
        }

        /// <summary>
        /// Rebuilds the observation through the WinlogonObservation constructor that takes
        /// ArchiveData. This is the reverse of the GetArchiveDataFromObservation call that feeds
        /// the archiver in OldDetectorOperations.
        /// </summary>
        public WinlogonObservation ConvertArchiveDataToObservation(ArchiveData archiveData)
        {
            return new WinlogonObservation(archiveData);
        }
    }
}
