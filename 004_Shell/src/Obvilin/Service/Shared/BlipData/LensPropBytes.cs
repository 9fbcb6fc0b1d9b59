/*
 * Binds one byte-array property of a group to a getter and setter delegate, keeping the group and
 * property name alongside; the private constructor routes creation through Create, which returns
 * the interface type.
 */
#nullable enable
using System;

namespace Obvilin.Service.Shared.BlipData
{
    public class LensPropBytes<TGroup> : ILensPropBytes<TGroup>
    {
        private readonly Func<byte[]?> _getValue;

        private readonly Action<byte[]?> _setValue;

        private LensPropBytes(TGroup group, string propName, Func<byte[]?> getValue, Action<byte[]?> setValue)
        {
            _getValue = getValue;
            _setValue = setValue;
            Group = group;
            PropName = propName;
        }

        public static ILensPropBytes<TGroup> Create(TGroup group, string propName, Func<byte[]?> getValue, Action<byte[]?> setValue)
        {
            return new LensPropBytes<TGroup>(group, propName, getValue, setValue);
        }

        public TGroup Group { get; }

        public string PropName { get; }

        public byte[]? GetCurrentValue()
        {
            return _getValue();
        }

        public void SetCurrentValue(ILensModificationBytesSource source)
        {
            _setValue(source.GetValue());
        }

        /// <summary>
        /// Reset writes null through the setter, so absent bytes and a reset look the same to the
        /// getter.
        /// </summary>
        public void ResetValue()
        {
            _setValue(null);
        }
    }
}
