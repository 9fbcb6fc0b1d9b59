internal static class IpOverrideFormatter
{
    /// <summary>
    /// Country codes compare in upper case without surrounding blanks; a missing or blank code
    /// gives null.
    /// </summary>
    public static string Normalize(string countryCode)
    {
        return string.IsNullOrWhiteSpace(countryCode) ? null : countryCode.Trim().ToUpperInvariant();
    }
}
