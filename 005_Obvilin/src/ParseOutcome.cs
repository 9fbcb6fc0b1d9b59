/// <summary>
/// What text parsed as an IP range turned out to be.
/// </summary>
public enum ParseOutcome
{
    InvalidRange,
    IPSingle,
    IPSpan,
    Cidr
}
