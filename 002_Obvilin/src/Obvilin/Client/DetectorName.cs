using Obvilin.ClientCommon.Core;

namespace Obvilin.Client
{
    /// <summary>
    /// Detector names the access report looks up or names: the country meta detector, and the logon kinds it can
    /// show by a readable name (each its own name).
    /// </summary>
    internal static class DetectorName
    {
        public const string UserLogon = "UserLogon";
        public const string RemoteDesktop = "RemoteDesktop";
        public const string Authentication = "Authentication";

        public static class Metadetector
        {
            public const string Country = DetectorTypes.CountryMetaDetector;
        }
    }
}
