using System;
using Obvilin.Service.Shared;

/// <summary>
/// How times are shown: the system's own format or the app's, and which zone.
/// </summary>
public sealed record TimeSettings(bool UseSystemFormat, TimeReference TimeZoneToShow);

/// <summary>
/// The clock settings the time views follow, with the hook that tells them when the system clock
/// changed.
/// </summary>
public sealed class TimeService
{
    private readonly ICurrentValue<TimeSettings> settings;
    private readonly Action<Action> subscribeTimeChanged;

    internal TimeService(ICurrentValue<TimeSettings> settings, Action<Action> subscribeTimeChanged)
    {
        this.settings = settings;
        this.subscribeTimeChanged = subscribeTimeChanged;
    }

    public TimeSettings CurrentTimeSettings => settings.Value;
}
