using System;
using System.Collections.Generic;

/// <summary>
/// A country of the region tree: its code, its name and any other names it is known by.
/// </summary>
public sealed class CountryInfo
{
    public CountryInfo(string countryCode, string countryName)
        : this(countryCode, countryName, Array.Empty<string>())
    {
    }

    public CountryInfo(string countryCode, string countryName, string[] alternativeNames)
    {
        CountryCode = countryCode;
        CountryName = countryName;
        AlternativeNames = alternativeNames;
    }

    public string CountryCode { get; }

    public string CountryName { get; }

    public IReadOnlyList<string> AlternativeNames { get; }
}
