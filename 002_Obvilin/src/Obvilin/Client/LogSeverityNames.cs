namespace Obvilin.Client
{
    // wLog2.Log takes the severity as an int (entries below wLog2.Threshold are dropped; callers
    // that pass numbers use 0 for tracing up to 5 for errors). Files name that scale under
    // several names; each name is a set of those ints.

    internal static class LOGSEVERITY
    {
        public const int NOTICE = 1;
        public const int WARNING = 4;
        public const int ERROR = 5;
    }

    internal static class wLogKind
    {
        public const int Information = 1;
        public const int Error = 5;
    }

    internal static class LogSeverity
    {
        public const int Error = 5;
    }

    internal static class wLogLevel
    {
        public const int DEBUG = 0;
    }

    internal static class LoggerSeverities
    {
        public const int Debug = 0;
        public const int Error = 5;
        public const int Emergency = 5;
    }

    internal static class LogEntryType
    {
        public const int Informational = 1;
    }
}

namespace Obvilin.Service
{
    internal static class LogType
    {
        public const int Warning = 4;
        public const int Error = 5;
    }
}
