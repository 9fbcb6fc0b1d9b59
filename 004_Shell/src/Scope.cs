/// <summary>
/// Where an AccessFlagsAttribute applies; All is the attribute's default.
/// </summary>
public enum Scope
{
    All,
}
