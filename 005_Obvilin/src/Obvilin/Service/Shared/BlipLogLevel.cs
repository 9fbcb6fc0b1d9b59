/*
 * Log severities stored as a byte, from Trace upward to Critical, plus None.
 */
namespace Obvilin.Service.Shared
{
  public enum BlipLogLevel : byte
  {
    Trace,
    Debug,
    Information,
    Warning,
    Error,
    Critical,
    None
  }
}
