#nullable enable
using System.Collections.Generic;
using Obvilin.Console.Common.Connections;

public sealed partial class ViewFactory
{
	/// <summary>
	/// The metrics panel is shown in every phase.
	/// </summary>
	public IReadOnlyList<ServiceConfigurationPhase>? Children => null;
}
