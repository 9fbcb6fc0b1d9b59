/// <summary>
/// The result of preparing a specific upgrade.
/// </summary>
public enum PrepareOutcome
{
    Prepared,
    NotPrepared,
    NotFound,
    Unsupported
}
