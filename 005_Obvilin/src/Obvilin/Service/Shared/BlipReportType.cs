/*
 * Report periods that can be chosen: daily or weekly.
 */
using System.Reactive.Subjects;

namespace Obvilin.Service.Shared
{
  public enum BlipReportType
  {
    DailyReport,
    WeeklyReport
  }
}
