/*
 * Marks an endpoint's account grouping as either unassociated or associated.
 */
namespace Obvilin.Console.Common.Connections
{
	public enum EndpointAccountGroupType
	{
		Unassociated,
		Associated
	}
}
