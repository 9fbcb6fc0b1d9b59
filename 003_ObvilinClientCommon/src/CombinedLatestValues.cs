/*
 * Merges two to four ICurrentValue sources into one ICurrentValue whose value is a tuple of their
 * latest values; the two-source overload with a combiner yields whatever that combiner returns
 * instead. Each overload pairs Observable.CombineLatest over the sources' Observable streams with
 * a seed built from their current Value properties. CombineLatest emits nothing until every source
 * has produced an item, so the seed is what makes the combined value usable at once.
 */
using System;
using System.Reactive.Linq;

namespace Obvilin.ClientCommon
{
    public static class CombinedLatestValues
    {
        public static ICurrentValue<Tuple<T1, T2, T3, T4>> CombinedValues<T1, T2, T3, T4>(this ICurrentValue<T1> cv, ICurrentValue<T2> cv2, ICurrentValue<T3> cv3, ICurrentValue<T4> cv4)
        {
            return new FromObservableCurrentValue<Tuple<T1, T2, T3, T4>>(Observable.CombineLatest(cv.Observable, cv2.Observable, cv3.Observable, cv4.Observable, Tuple.Create), Tuple.Create(cv.Value, cv2.Value, cv3.Value, cv4.Value));
        }

        public static ICurrentValue<Tuple<T1, T2, T3>> CombinedValues<T1, T2, T3>(this ICurrentValue<T1> cv, ICurrentValue<T2> cv2, ICurrentValue<T3> cv3)
        {
            return new FromObservableCurrentValue<Tuple<T1, T2, T3>>(Observable.CombineLatest(cv.Observable, cv2.Observable, cv3.Observable, Tuple.Create), Tuple.Create(cv.Value, cv2.Value, cv3.Value));
        }

        public static ICurrentValue<Tuple<T1, T2>> CombinedValues<T1, T2>(this ICurrentValue<T1> cv, ICurrentValue<T2> cv2)
        {
            return new FromObservableCurrentValue<Tuple<T1, T2>>(Observable.CombineLatest(cv.Observable, cv2.Observable, Tuple.Create), Tuple.Create(cv.Value, cv2.Value));
        }

        public static ICurrentValue<TCombined> CombinedValues<T1, T2, TCombined>(this ICurrentValue<T1> cv, ICurrentValue<T2> cv2, Func<T1, T2, TCombined> combiner)
        {
            return new FromObservableCurrentValue<TCombined>(Observable.CombineLatest(cv.Observable, cv2.Observable, combiner), combiner(cv.Value, cv2.Value));
        }
    }
}
