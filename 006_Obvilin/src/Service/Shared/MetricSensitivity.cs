/*
 * Whether viewing a metric requires authentication.
 */
namespace Obvilin.Service.Shared
{
	public enum MetricSensitivity
	{
		AuthenticationRequired,
		VisibleWhenUnauthenticated,
	}
}
