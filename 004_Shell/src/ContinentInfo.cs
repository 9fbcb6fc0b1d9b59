using System;
using System.Collections.Generic;

/// <summary>
/// A region of the region tree (the world, a continent or a part of one), holding either
/// countries or smaller regions.
/// </summary>
public sealed class ContinentInfo
{
    private readonly ContinentInfo[] subGroups;
    private readonly GeoScope scope;

    public ContinentInfo(string name, GeoScope scope, ContinentInfo[] subGroups)
    {
        Name = name;
        this.scope = scope;
        this.subGroups = subGroups;
        Countries = Array.Empty<CountryInfo>();
    }

    public ContinentInfo(string name, GeoScope scope, CountryInfo[] countries)
    {
        Name = name;
        this.scope = scope;
        this.subGroups = Array.Empty<ContinentInfo>();
        Countries = countries;
    }

    public string Name { get; }

    public IReadOnlyList<CountryInfo> Countries { get; }

    public GeoScope GetScope() => scope;

    public bool HasCountries() => Countries.Count > 0;

    public bool HasSubGroups() => subGroups.Length > 0;

    public IReadOnlyList<ContinentInfo> GetSubGroups() => subGroups;
}
