using System;
using Obvilin.ClientCommon;
using Obvilin.ClientCommon.Core;
using Obvilin.ClientCommon.WPF;

/// <summary>Either a callback for single observations or an observable stream of observations</summary>
internal struct ObservationSource
{
    /// <summary>
    /// Exactly one mode is set: the callback constructor leaves observable and countryLookup null,
    /// and the observable constructor leaves callback null.
    /// </summary>
    private readonly bool isObservable;
    private readonly Action<BaseObservationAndID> callback;
    private readonly IObservable<ObservationAndObservationType> observable;
    private readonly CurrentValue<IGeographicalCountryLookup> countryLookup;

    public ObservationSource(Action<BaseObservationAndID> callback)
        : this()
    {
        this.callback = callback;
        this.isObservable = false;
    }

    public ObservationSource(IObservable<ObservationAndObservationType> observable, CurrentValue<IGeographicalCountryLookup> countryLookup)
        : this()
    {
        this.observable = observable;
        this.countryLookup = countryLookup;
        this.isObservable = true;
    }

    public bool IsObservable()
    {
        return isObservable;
    }

    public CurrentValue<IGeographicalCountryLookup> GetCountryLookup()
    {
        return countryLookup;
    }

    public void Notify(BaseObservationAndID observation)
    {
        // In observable mode callback is null, so Notify silently does nothing.
        if (callback != null)
        {
            callback(observation);
        }
    }

    public IObservable<ObservationAndObservationType> GetObservable()
    {
        return observable;
    }
}
