/*
 * Operational commands: stop, restart, trigger metrics, upgrade, trigger license check.
 */
namespace Obvilin.Service.Shared
{
  public enum BlipOperationalCommand
  {
    Stop,
    Restart,
    TriggerMetrics,
    Upgrade,
    TriggerLicenseCheck
  }
}
