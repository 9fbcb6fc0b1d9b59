/// <summary>
/// How a country zone is applied.
/// </summary>
public enum ZoneKind
{
    Disabled,
    Blacklist,
    Whitelist
}
