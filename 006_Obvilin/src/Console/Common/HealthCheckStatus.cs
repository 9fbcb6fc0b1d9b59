/*
 * Byte-backed health flag; NotHealthy is 0, so the default is unhealthy.
 */
namespace Obvilin.Console.Common
{
	public enum HealthCheckStatus : byte
	{
		NotHealthy,
		Healthy
	}
}
