namespace Obvilin.ClientData
{
    /// <summary>
    /// Country codes that stand for address ranges rather than countries.
    /// </summary>
    public static class SharedConversions
    {
        public const string CountryCodeInternal = "Internal";
        public const string CountryCodeReserved = "Reserved";
    }
}
