/*
 * Panel descriptor for SMTP settings that builds its WPF control on demand, plus a small labeled
 * item holding an IP range. CreateControl creates an SMTPSettingsView, gives it a view model fed
 * from the parent services' sessions, selection, messages, context and a current-value stream of
 * SMTP verification responses, then wires the send service and calls ConfigureSaver.
 */
using Obvilin.Service.Shared;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using ReactiveUI;
using Obvilin.Console.Common.Connections;

public sealed class SmtpSettingsItem : IPanelDescriptor
{
	private readonly ICurrentValue<string> sapNames;

	private readonly IReadOnlyList<ServiceConfigurationPhase>? sapItems;

	private readonly IReadOnlyList<( string text, long count )>? sapCounts;

	private readonly IReadOnlyList<( string text, long count )>? sapSizes;

	public string Label => StringTable.Lookup(-274430770);

	public ICurrentValue<string> GetNames() => sapNames;
	
	public string? Group => StringTable.Lookup(-274430750);
		
	public string GetDescription() =>
		StringTable.Lookup(-274349088);

	public BadgeElement? Convert(BadgeRequest sapRequest) => null;

	public IReadOnlyList<ServiceConfigurationPhase>? Children => sapItems;

	public IReadOnlyList<( string text, long count )>? Counts => sapCounts;

	public IReadOnlyList<( string text, long count )>? Sizes => sapSizes;

	public System.Windows.Controls.Control CreateControl(
		ClientServices sapParent,
		BadgeElement? sapBadge )
	{
		// A fixed 8-unit margin on all sides; the context is set on the view before its view model
		// exists.
		var sapResult = new Shell.SMTPSettingsView { Margin = new System.Windows.Thickness( 8.0 ), VerificationSourceProperty = sapParent.GetContext() };

		sapResult.ViewModel = new Obvilin.Console.Windows.Controls.SMTPSettingsViewModel(
			sapParent.GetSessions(),
			sapParent.GetSelection(),
			sapParent.GetMessages().ToCurrentValue<IObservable<BlipVerifySMTPResponseMessageFromService>>( client => client.GetMessageSequence<BlipVerifySMTPResponseMessageFromService>(), sapParent.GetContext() ),
			sapParent.GetMessages(),
			sapParent.GetContext() );

		sapResult.SendServiceProperty = sapParent.GetMessages();

		// Called after ViewModel and SendServiceProperty are assigned, as the last setup step
		// before returning.
		sapResult.ConfigureSaver();

		sapParent.GetContext().AtEnd( () => { } );

		return sapResult;
	}
	
}

/// <summary>
/// Carries an IP range with fixed label and details text from the string table.
/// </summary>
internal sealed class ShowDetailsMessage : ILabeledItem
{
	private readonly Obvilin.Common.IPRange sapIPRange;

	public ShowDetailsMessage( Obvilin.Common.IPRange sapIPRange )
	{
		this.sapIPRange = sapIPRange;
	}

	public string GetLabel() => StringTable.Lookup(-274387546);

	public string GetDetails() => StringTable.Lookup(-274404220);

	public Obvilin.Common.IPRange IPRange => sapIPRange;
}
