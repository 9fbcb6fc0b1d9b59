namespace Obvilin.Client
{
    /// <summary>
    /// Element names of a Winlogon observation's fields in its archived form; reading and writing
    /// use the same names.
    /// </summary>
    internal static class xNamesOfArchiveableIValueFields
    {
        public const string IdName = "id";
        public const string TimeCreatedName = "timeCreated";
        public const string TargetDomainName = "targetDomainName";
        public const string Status = "status";
        public const string SubStatus = "subStatus";
        public const string LogonType = "logonType";
        public const string WorkstationName = "workstationName";
        public const string IPPort = "ipPort";
        public const string Thumbprint = "thumbprint";
    }
}
