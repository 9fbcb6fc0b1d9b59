/*
 * Kinds of service message subscription, stored as a byte: log, metric, or observation.
 */
using MessagePack;

namespace Obvilin.Service.Shared
{
  public enum BlipSubscribeToMessageToServiceSubscriptionType : byte
  {
    Log,
    Metric,
    Observation
  }
}
