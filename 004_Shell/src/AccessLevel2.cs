/// <summary>
/// The access an AccessFlagsAttribute grants; Read is the attribute's default.
/// </summary>
public enum AccessLevel2
{
    Read,
}
