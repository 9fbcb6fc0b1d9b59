/// <summary>
/// Three geographic scope levels, from World down to continent subgroups.
/// </summary>
public enum GeoScope
{
    World,
    Continent,
    ContinentSubGroup
}
