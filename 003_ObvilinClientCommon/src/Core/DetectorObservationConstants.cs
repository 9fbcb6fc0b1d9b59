/*
 * Holds observation type names; CountryMetaObservationType is computed by
 * DetectorTypes.GetObservationType, whose default branch gives "CountryMetaObservation", so it is
 * static readonly rather than const.
 */
namespace Obvilin.ClientCommon.Core
{
    static class DetectorObservationConstants
    {
        // general
        public static readonly string CountryMetaObservationType = DetectorTypes.GetObservationType(DetectorTypes.CountryMetaDetector);

        // known others
        public const string SqllogonObservationType                 = @"SqllogonObservation";
        public const string WinlogonObservationType                 = @"WinlogonObservation";
        public const string SMTPExchangeObservationType             = @"SMTPExchangeObservation";
    }
}
