using System;
using Obvilin.Service.Shared;
using Obvilin.Console.Common.Connections;

public sealed partial class ReportRecipientsHost
{
	/// <summary>
	/// The service's replies to send-report-now requests; none while no service is connected.
	/// </summary>
	static IObservable<BlipReportSentResponseMessageFromService> GetSentResponses(IServiceConfigurationConnection endpoint) =>
		endpoint?.GetMessageSequence<BlipReportSentResponseMessageFromService>() ?? System.Reactive.Linq.Observable.Never<BlipReportSentResponseMessageFromService>();
}
