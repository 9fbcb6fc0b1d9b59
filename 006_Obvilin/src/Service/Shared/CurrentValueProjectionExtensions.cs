using System;
using System.Reactive.Linq;
using Obvilin.Core.Common;

namespace Obvilin.Service.Shared
{
    public static class CurrentValueProjectionExtensions
    {
        /// <summary>
        /// Parses the string into the enum and uses defaultValue when parsing fails.
        /// </summary>
        public static ICurrentValue<TProjected> ToCurrentValue<TProjected>(this ICurrentValue<string> cv, TProjected defaultValue,
            Lifetime lifetime = null) where TProjected : struct, Enum =>
            cv.ToCurrentValue(s => Enum.TryParse(s, out TProjected ip) ? ip : defaultValue, lifetime);

        /// <summary>
        /// Follows the current value chosen by subSelect for each value of original, switching to a
        /// new inner value whenever original changes.
        /// </summary>
        public static ICurrentValue<TSelected> ToSerialCurrentValue<TOriginal, TSelected>(
            this ICurrentValue<TOriginal> original, Func<TOriginal, ICurrentValue<TSelected>> subSelect, Lifetime lifetime = null)
        {
            var initialSelected = subSelect(original.Value);
            var serialValue = new SerialCurrentValue<TSelected>(initialSelected.Value, lifetime: lifetime);

            // Original replays its current value at once, so subSelect runs a second time on that
            // value and a fresh series replaces the first one. The subscription ends with the
            // lifetime.
            original.Subscribe(o => {
                var newSelected = subSelect(o);
                serialValue.Succeed(newSelected);
            }).DisposeWith(lifetime ?? Lifetime.Forever);

            return serialValue;
        }

        public static ICurrentValue<TSpecific> OfType<TOriginal, TSpecific>(this ICurrentValue<TOriginal> original)
            where TSpecific : TOriginal
        {
            // fail if cast fails
            // ReSharper disable once UnusedVariable
            var test = (TSpecific) (object)original.Value;
            return original.ToCurrentValue(o => (TSpecific) (object) o);
        }
    }
}
