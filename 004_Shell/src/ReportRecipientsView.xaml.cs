/*
 * Describes the report-recipients panel. Its label, group and description come from the string
 * table, and it has no badge. It exposes optional recipient phases and two optional lists of named
 * totals. CreateControl builds the view with an 8-unit margin and gives its view model the
 * caller's session, selection, message, context and logger services.
 */
#nullable enable
using Obvilin.Console.Windows.Controls;
using Obvilin.Service.Shared;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Obvilin.Console.Common.Connections;

public sealed partial class ReportRecipientsHost : IPanelDescriptor
{
	readonly ICurrentValue<string> names;
	readonly IReadOnlyList<ServiceConfigurationPhase>? recipients;
	readonly IReadOnlyList<(string, long)>? primaryTotals;
	readonly IReadOnlyList<(string, long)>? secondaryTotals;

	public string Label =>
		StringTable.Lookup(-274428307);

	public ICurrentValue<string> GetNames() =>
		names;

	public string? Group =>
		StringTable.Lookup(-274428258);

	public string GetDescription() =>
		StringTable.Lookup(-274350034);

	/// <summary>
	/// A null result means no badge is shown for any request.
	/// </summary>
	public BadgeElement? Convert(BadgeRequest request) =>
		null;

	public IReadOnlyList<ServiceConfigurationPhase>? Children =>
		recipients;

	public IReadOnlyList<(string, long)>? PrimaryTotals =>
		primaryTotals;

	public IReadOnlyList<(string, long)>? SecondaryTotals =>
		secondaryTotals;

	public Control CreateControl(ClientServices services, BadgeElement? badge)
	{
		var view = new Shell.ReportRecipientsView()
		{
			Margin = new Thickness(8),
			ServiceHost = services.GetContext(),
		};
		// The message service is wrapped as a current value bound to the service context, and
		// GetSentResponses picks the stream the view model watches.
		view.ViewModel = new ReportRecipientsViewModel(
			services.GetSessions(),
			services.GetSelection(),
			services.GetMessages(),
			services.GetMessages().ToCurrentValue<IObservable<BlipReportSentResponseMessageFromService>>(
				GetSentResponses,
				services.GetContext()),
			services.GetContext(),
			services.GetLogger());
		view.ServiceClient = services.GetMessages();
		view.SetDialogService(services.GetLogger());
		return view;
	}
}
