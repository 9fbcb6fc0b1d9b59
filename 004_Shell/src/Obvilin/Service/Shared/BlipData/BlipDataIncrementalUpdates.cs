/*
 * Pairs two incremental update messages, one named Full and one named DuringSetup.
 */
namespace Obvilin.Service.Shared.BlipData;

public record BlipDataIncrementalUpdates(BlipDataIncrementalUpdateMessage Full, BlipDataIncrementalUpdateMessage DuringSetup)
{
}
