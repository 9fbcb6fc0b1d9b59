/// <summary>
/// The kind of mail a recipient can subscribe to.
/// </summary>
public enum ReportKind
{
    StartStop,
    LicenseInfo,
    BlockAdded,
    BlockRemoved,
    DailyReport,
    WeeklyReport
}
