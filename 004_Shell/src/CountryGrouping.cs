/// <summary>
/// How countries are grouped in a country tree.
/// </summary>
public enum CountryGrouping
{
    None,
    Shallow,
    Full,
    World,
    Continent,
    SubGroup,
}
