/*
 * Message asking the service for an access report between two UTC instants; Include selects what
 * to return and QueryID pairs the reply with the query, using MessagePack keys 0 to 3.
 */
using System;
using MessagePack;

namespace Obvilin.Service.Shared;

[MessagePackObject]
public class BlipAccessReportQueryMessageToService : BlipMessageToService
{
	public BlipAccessReportQueryMessageToService(DateTime startUTC, DateTime endUTC, BlipAccessReportInclude include, Guid queryID)
	{
		StartUTC = startUTC;
		EndUTC = endUTC;
		Include = include;
		QueryID = queryID;
	}

	[Key(0)] public DateTime StartUTC { get; }
	[Key(1)] public DateTime EndUTC { get; }
	[Key(2)] public BlipAccessReportInclude Include { get; }
	[Key(3)] public Guid QueryID { get; }
}
