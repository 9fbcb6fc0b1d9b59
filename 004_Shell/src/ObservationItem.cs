/*
 * Read-only panel descriptor whose label, group and description come from fixed string-table
 * entries, exposing names, child configuration phases and two lists of text-and-count pairs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using ReactiveUI;
using Obvilin.Service.Shared;
using Obvilin.Common;
using Obvilin.Console.Common.Connections;

public sealed class ObservationItem : IPanelDescriptor
{
	/// <summary>
	/// Each entry pairs display text with a 64-bit count; the list itself may be null.
	/// </summary>
	private readonly IReadOnlyList<( string text, long count )>? sapPrimaryCounts;

	private readonly IReadOnlyList<( string text, long count )>? sapSecondaryCounts;

	private readonly ICurrentValue<string> sapNames;

	private readonly IReadOnlyList<ServiceConfigurationPhase>? sapItems;

	public string Label => StringTable.Lookup(-274403408);

	public ICurrentValue<string> GetNames() => sapNames;

	public string? Group => StringTable.Lookup(-274403416);
		
	public string GetDescription() =>
		StringTable.Lookup(-274403392);

	public IReadOnlyList<ServiceConfigurationPhase>? Children => sapItems;

	/// <summary>
	/// Returns null for every request, so this descriptor never supplies a badge element.
	/// </summary>
	public BadgeElement? Convert(BadgeRequest sapRequest) => null;

	public IReadOnlyList<( string text, long count )>? PrimaryCounts => sapPrimaryCounts;

	public IReadOnlyList<( string text, long count )>? SecondaryCounts => sapSecondaryCounts;
}
