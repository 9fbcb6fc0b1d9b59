/*
 * Byte-backed subscription kinds: log, metric or observation.
 */
using Obvilin.Service.Shared;

namespace Obvilin.Service.Shared
{
	public enum BlipSubscribeToMessageToServiceSubscriptionType : byte
	{
		Log,
		Metric,
		Observation
	}
}
