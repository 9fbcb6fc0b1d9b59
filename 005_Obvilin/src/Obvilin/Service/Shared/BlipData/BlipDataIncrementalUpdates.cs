/*
 * Pairs two incremental update messages, Full and DuringSetup, in one immutable record.
 */
namespace Obvilin.Service.Shared.BlipData;

public record BlipDataIncrementalUpdates(BlipDataIncrementalUpdateMessage Full, BlipDataIncrementalUpdateMessage DuringSetup);
