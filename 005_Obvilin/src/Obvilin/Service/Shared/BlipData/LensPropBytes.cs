/*
 * Wraps one named byte-array property of a group as a pair of delegates built through Create.
 * SetCurrentValue takes its value from a modification source; GetCurrentValue calls the getter on
 * each read.
 */
namespace Obvilin.Service.Shared.BlipData
{
    using System.Reactive.Subjects;
    using System;
    using System.Reactive.Linq;

    public class LensPropBytes<TGroup> : ILensPropBytes<TGroup>
    {
        LensPropBytes(TGroup group, string propName, Func<byte[]> getValue, Action<byte[]> setValue)
        {
            _getValue = getValue;
            _setValue = setValue;
            Group = group;
            PropName = propName;
        }

        public static ILensPropBytes<TGroup> Create(TGroup group, string propName, Func<byte[]> getValue, Action<byte[]> setValue)
        {
            return new LensPropBytes<TGroup>(group, propName, getValue, setValue);
        }

        readonly Func<byte[]> _getValue;
        readonly Action<byte[]> _setValue;

        public TGroup Group { get; }
        public string PropName { get; }
        public byte[] GetCurrentValue() => _getValue();
        public void SetCurrentValue(ILensModificationBytesSource source) => _setValue(source.GetValue());
        /// <summary>
        /// Reset passes null rather than an empty array to the setter.
        /// </summary>
        public void ResetValue() => _setValue(null);
    }
}
