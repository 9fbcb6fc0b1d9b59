using Obvilin.BlipData.Common;
using Obvilin.Common;
using System;
using DynamicData;

public static class ObservableSelectExtensions
{
    /// <summary>
    /// Any string that does not parse as a member of TProjected, including null, maps to Default.
    /// </summary>
    public static ObservableValue<TProjected> SelectEnum<TProjected>( this ObservableValue<string?> This, TProjected Default, ScopeLifetime? Lifetime ) where TProjected : struct, Enum
    {
        return This.ConvertWithFallback( ( Source ) => { return Enum.TryParse<TProjected>( Source, out var ProjectedValue ) == true ? ProjectedValue : Default; }, Lifetime );
    }

    /// <summary>
    /// The result is seeded from the current value, then follows each later source value; a null
    /// selection resets it to default.
    /// </summary>
    public static ObservableValue<TSelected> SelectMany<TOriginal, TSelected>( this ObservableValue<TOriginal> This, Func<TOriginal?, ObservableValue<TSelected>?> Selector, ScopeLifetime? Lifetime )
    {
        var Selected = Selector( This.Value );
        var ReturnValue = Selected == null ? new ValueSubject<TSelected>( default(TSelected)!, Lifetime ) : new ValueSubject<TSelected>( Selected.Value, Lifetime );

        // Only the selected value at each source change is copied; later changes inside the
        // selected observable are not followed. The subscription ends with the lifetime.
        var Subscription = This.Subscribe( ( Source ) =>
        {
            var Current = Selector( Source );
            if ( Current == null )
                ReturnValue.SetSource( default! );
            else
                ReturnValue.SetSource( Current.Value );
        } );
        Lifetime?.Track( Subscription );

        return ReturnValue;
    }

    public static ObservableValue<TSpecific> CastTo<TOriginal, TSpecific>( this ObservableValue<TOriginal> This ) where TSpecific : TOriginal
    {
        // Performs the cast once up front so a value of the wrong type fails here rather than on
        // first update.
        var _ = (TSpecific?) This.Value;
        return This.ConvertWithFallback<TSpecific>( ( Source ) => { return (TSpecific) Source!; }, null );
    }
}
