/*
 * Options for access reports: which outcomes to include, and a daily or weekly period.
 */
namespace Obvilin.Service.Shared;

public enum BlipAccessReportInclude
{
    SuccessFailure = 0,
    Success = 1,
    Failure = 2,
}

public enum BlipReportType
{
    DailyReport = 0,
    WeeklyReport = 1,
}
