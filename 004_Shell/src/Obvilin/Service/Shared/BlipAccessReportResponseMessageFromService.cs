/*
 * Reply to an access-report query carrying a list of observations, a flag set when more remain,
 * and a QueryID that pairs it with its query, serialized under MessagePack keys 0 to 2.
 */
using System;
using System.Collections.Generic;
using MessagePack;

namespace Obvilin.Service.Shared;

[MessagePackObject]
public class BlipAccessReportResponseMessageFromService : BlipMessageFromService
{
	public BlipAccessReportResponseMessageFromService(IReadOnlyList<BlipObservation> observations, Boolean moreObservations, Guid queryID)
	{
		Observations = observations;
		MoreObservations = moreObservations;
		QueryID = queryID;
	}

	[Key(0)] public IReadOnlyList<BlipObservation> Observations { get; }
	[Key(1)] public Boolean MoreObservations { get; }
	[Key(2)] public Guid QueryID { get; }
}
