/*
 * Adapts one named nullable DateTime property of a group to the lens interface through Create, a
 * getter and a setter. Every read and write calls the delegates directly. Nothing here converts or
 * checks the value's kind.
 */
namespace Obvilin.Service.Shared.BlipData
{
    using System.Reactive.Subjects;
    using System;
    using System.Reactive.Linq;

    public class LensPropDateTimeUTC<TGroup> : ILensPropDateTimeUTC<TGroup>
    {
        LensPropDateTimeUTC(TGroup group, string propName, Func<DateTime?> getValue, Action<DateTime?> setValue)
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

        readonly Func<DateTime?> _getValue;
        readonly Action<DateTime?> _setValue;

        public TGroup Group { get; }
        public string PropName { get; }
        public DateTime? GetCurrentValue() => _getValue();
        public void SetCurrentValue(ILensModificationDateTimeUTCSource source) => _setValue(source.GetValue());
        /// <summary>
        /// Reset sends null to the setter, which then owns clearing the value.
        /// </summary>
        public void ResetValue() => _setValue(null);
    }
}
