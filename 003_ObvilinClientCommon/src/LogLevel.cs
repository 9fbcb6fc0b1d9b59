namespace Obvilin.ClientCommon
{
    /// <summary>
    /// Names for wLog2's int severities (0 tracing .. 5 errors, as wLog2.INFO and wLog2.ERROR).
    /// </summary>
    internal static class LogLevel
    {
        public const int Debug = wLog2.DEBUG;
        public const int DEBUG = wLog2.DEBUG;
        public const int Detail = wLog2.DEBUG;
        public const int DetectionDetail = wLog2.DEBUG;
        public const int Info = 1;
        public const int FireDetector = wLog2.IMPORTANT;
        public const int Important = wLog2.IMPORTANT;
        public const int Error = wLog2.ERROR;
        public const int ERROR = wLog2.ERROR;
        public const int Critical = wLog2.ERROR;
    }
}
