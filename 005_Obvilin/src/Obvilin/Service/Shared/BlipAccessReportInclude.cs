/*
 * Selects whether an access report includes successes, failures, or both.
 */
namespace Obvilin.Service.Shared
{
  public enum BlipAccessReportInclude
  {
    SuccessFailure,
    Success,
    Failure
  }
}
