/*
 * Exposes one named nullable bool of a group through a getter and setter delegate. The private
 * constructor makes Create the only way to build one. Reads and writes go straight through the
 * delegates, with nothing cached here.
 */
namespace Obvilin.Service.Shared.BlipData
{
    using System.Reactive.Subjects;
    using System;
    using System.Reactive.Linq;

    public class LensPropBool<TGroup> : ILensPropBool<TGroup>
    {
        LensPropBool(TGroup group, string propName, Func<bool?> getValue, Action<bool?> setValue)
        {
            _getValue = getValue;
            _setValue = setValue;
            Group = group;
            PropName = propName;
        }

        public static ILensPropBool<TGroup> Create(TGroup group, string propName, Func<bool?> getValue, Action<bool?> setValue)
        {
            return new LensPropBool<TGroup>(group, propName, getValue, setValue);
        }

        readonly Func<bool?> _getValue;
        readonly Action<bool?> _setValue;

        public TGroup Group { get; }
        public string PropName { get; }
        public bool? GetCurrentValue() => _getValue();
        public void SetCurrentValue(ILensModificationBoolSource source) => _setValue(source.GetValue());
        /// <summary>
        /// Reset writes null through the same setter, leaving the delegate to decide what no value
        /// means.
        /// </summary>
        public void ResetValue() => _setValue(null);
    }
}
