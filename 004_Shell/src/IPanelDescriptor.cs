using System.Collections.Generic;
using Obvilin.Console.Common.Connections;

/// <summary>
/// Describes one panel of the endpoint view: its label and group, the phases it is shown in
/// (null for all), and how its badges are kept up to date.
/// </summary>
public interface IPanelDescriptor
{
    string Label { get; }

    string? Group { get; }

    IReadOnlyList<ServiceConfigurationPhase>? Children { get; }

    string GetDescription();

    BadgeElement? Convert(BadgeRequest request);
}
