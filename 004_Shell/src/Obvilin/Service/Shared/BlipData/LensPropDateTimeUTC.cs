/*
 * Binds one nullable DateTime property of a group to a getter and setter delegate, with the group
 * and property name kept for callers.
 */
using System;

namespace Obvilin.Service.Shared.BlipData
{
    public class LensPropDateTimeUTC<TGroup> : ILensPropDateTimeUTC<TGroup>
    {
        private readonly Func<DateTime?> _getValue;

        private readonly Action<DateTime?> _setValue;

        private LensPropDateTimeUTC(TGroup group, string propName, Func<DateTime?> getValue, Action<DateTime?> setValue)
        {
            _getValue = getValue;
            _setValue = setValue;
            Group = group;
            PropName = propName;
        }

        public static ILensPropDateTimeUTC<TGroup> Create(TGroup group, string propName, Func<DateTime?> getValue, Action<DateTime?> setValue)
        {
            return new LensPropDateTimeUTC<TGroup>(group, propName, getValue, setValue);
        }

        public TGroup Group { get; }

        public string PropName { get; }

        /// <summary>
        /// Each call runs the getter again, so the result reflects the group's state at that moment
        /// rather than a cached copy.
        /// </summary>
        public DateTime? GetCurrentValue()
        {
            return _getValue();
        }

        /// <summary>
        /// No conversion to UTC happens here; the source's value reaches the setter unchanged, and
        /// ResetValue sends null instead.
        /// </summary>
        public void SetCurrentValue(ILensModificationDateTimeUTCSource source)
        {
            _setValue(source.GetValue());
        }

        public void ResetValue()
        {
            _setValue(null);
        }
    }
}
