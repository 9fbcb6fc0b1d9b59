/*
 * Gives access to one named nullable long of a group through a getter and setter created by
 * Create. Values pass through unchanged, and each read invokes the getter again.
 */
namespace Obvilin.Service.Shared.BlipData
{
    using System.Reactive.Subjects;
    using System;
    using System.Reactive.Linq;

    public class LensPropLong<TGroup> : ILensPropLong<TGroup>
    {
        LensPropLong(TGroup group, string propName, Func<long?> getValue, Action<long?> setValue)
        {
            _getValue = getValue;
            _setValue = setValue;
            Group = group;
            PropName = propName;
        }

        public static ILensPropLong<TGroup> Create(TGroup group, string propName, Func<long?> getValue, Action<long?> setValue)
        {
            return new LensPropLong<TGroup>(group, propName, getValue, setValue);
        }

        readonly Func<long?> _getValue;
        readonly Action<long?> _setValue;

        public TGroup Group { get; }
        public string PropName { get; }
        public long? GetCurrentValue() => _getValue();
        public void SetCurrentValue(ILensModificationLongSource source) => _setValue(source.GetValue());
        /// <summary>
        /// Reset hands null to the setter, so a reset differs from setting zero.
        /// </summary>
        public void ResetValue() => _setValue(null);
    }
}
