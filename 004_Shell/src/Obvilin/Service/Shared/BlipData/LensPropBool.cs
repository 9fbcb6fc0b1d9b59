/*
 * Exposes one nullable bool property of a group through a getter and setter delegate pair, with
 * the group and property name carried alongside.
 */
using System;

namespace Obvilin.Service.Shared.BlipData
{
    public class LensPropBool<TGroup> : ILensPropBool<TGroup>
    {
        private readonly Func<bool?> _getValue;

        private readonly Action<bool?> _setValue;

        private LensPropBool(TGroup group, string propName, Func<bool?> getValue, Action<bool?> setValue)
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

        public TGroup Group { get; }

        public string PropName { get; }

        public bool? GetCurrentValue()
        {
            return _getValue();
        }

        /// <summary>
        /// The value is pulled from the source and handed to the setter; the group is never passed,
        /// so the delegates have to capture it themselves.
        /// </summary>
        public void SetCurrentValue(ILensModificationBoolSource source)
        {
            _setValue(source.GetValue());
        }

        public void ResetValue()
        {
            _setValue(null);
        }
    }
}
