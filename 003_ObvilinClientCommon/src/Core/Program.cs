namespace Obvilin.ClientCommon.Core
{
    /// <summary>
    /// Texts of the detectors in this library.
    /// </summary>
    internal static class Program
    {
        internal static class StringResources
        {
            public const string detectorSMTP_detectorFriendlyName = "Exchange SMTP Detector";
            public const string rulesDefault_excessivePSRemoting = "Excessive SMTP authentication failures";
            public const string PowerShellLogging_ProviderUnavaliableBecauseUnwiseOSVersion = "Unsupported version of Windows";
        }
    }
}
