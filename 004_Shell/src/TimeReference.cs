/// <summary>
/// The time zone times are shown in.
/// </summary>
public enum TimeReference
{
    Origin,
    Local,
    UTC,
}
