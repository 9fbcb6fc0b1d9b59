/*
 * Turns a hosted value into an ICurrentValue that starts from the present Value and re-reads it,
 * optionally through a selector, each time a version is published. The published number itself is
 * ignored; only the value read at that moment counts.
 */
using DynamicData;
using System;
using System.Reactive.Linq;

namespace Obvilin.Service.Shared.BlipData
{
    public static class BlipHostedValueExtensions
    {
        public static ICurrentValue<T> ToCurrentValue<T>( this BlipHostedValue<T> hostedValue )
        {
            var ret = hostedValue.VersionChanges.Select( _ => hostedValue.Value )
                .ToCurrentValue( hostedValue.Value );
            return ret;
        }

        public static ICurrentValue< TProjected > ToCurrentValue< TSource, TProjected >(
            this BlipHostedValue< TSource > hostedValue,
            Func< TSource, TProjected > selector )
        {
            return hostedValue.VersionChanges.Select( _ => selector( hostedValue.Value ) )
                .ToCurrentValue( selector( hostedValue.Value ) );
        }
    }
}
