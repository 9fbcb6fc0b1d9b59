#nullable enable
using System;
using Obvilin.Service.Shared;

/// <summary>
/// One observation (a logon attempt a detector saw) as the observation lists show it.
/// </summary>
public sealed class ObservationViewModel
{
    private readonly DetectorTypeModel model;
    private readonly BlipObservation observation;
    private readonly string timeZoneId;

    public ObservationViewModel(DetectorTypeModel model, BlipObservation observation, string timeZoneId)
    {
        this.model = model;
        this.observation = observation;
        this.timeZoneId = timeZoneId;
    }

    public BlipObservation GetObservation() => observation;

    /// <summary>
    /// The observation, for bindings (the observation list's cells bind to "Observation").
    /// </summary>
    public BlipObservation Observation => observation;
}
