namespace Obvilin.ClientCommon.Core
{
    using System;
    using System.Net;
    using Obvilin.ProviderInterface;

    /// <summary>
    /// A detector that takes the engine's detector settings.
    /// </summary>
    public interface ICanHaveDetectorSettings
    {
        void SetDetectorSettings(IObservable<bool> coalesceWinlogonNetworkSuccess);
    }

    /// <summary>
    /// A meta detector: it is fed the observations of the other detectors and the current country
    /// lookup.
    /// </summary>
    public interface ICanHaveOtherDetectorObservations
    {
        void SetOtherDetectorObservations(IObservable<ObservationAndObservationType> detectorObservations, CurrentValue<IGeographicalCountryLookup> countryLookup);
    }

    public interface IDetectorSettingsShouldIgnoreObservation
    {
        bool ShouldIgnoreObservation(BaseObservation obs);
    }

    public interface IGeographicalCountryLookup
    {
        /// <summary>
        /// The ISO country code of the address, or null when unknown.
        /// </summary>
        string LookupCountryCodeForIPAddress(IPAddress address);
        string ReadableDatabaseVersion { get; }
        string ReadableDatabaseType { get; }
    }

    /// <summary>
    /// An archived observation with the ID the archive gave it.
    /// </summary>
    public class BaseObservationAndID
    {
        public BaseObservationAndID(BaseObservation observation, int observationID)
        {
            Observation = observation;
            ObservationID = observationID;
        }

        public BaseObservation Observation { get; private set; }
        public int ObservationID { get; private set; }
    }

    public class ObservationAndObservationType
    {
        public ObservationAndObservationType(BaseObservationAndID observationAndID, string observationType)
        {
            ObservationAndID = observationAndID;
            ObservationType = observationType;
        }

        public BaseObservationAndID ObservationAndID { get; private set; }
        public string ObservationType { get; private set; }
    }
}
