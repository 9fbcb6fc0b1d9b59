/// <summary>
/// How many levels the country selector tree shows.
/// </summary>
public enum ProvisionMode
{
    Flat,
    OneLevel,
    TwoLevels,
}
