/*
 * Wraps one nullable long property of a group as a lens whose reads and writes run through the
 * supplied getter and setter delegates.
 */
using System;

namespace Obvilin.Service.Shared.BlipData
{
    public class LensPropLong<TGroup> : ILensPropLong<TGroup>
    {
        private readonly Func<long?> _getValue;

        private readonly Action<long?> _setValue;

        private LensPropLong(TGroup group, string propName, Func<long?> getValue, Action<long?> setValue)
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

        public TGroup Group { get; }

        public string PropName { get; }

        public long? GetCurrentValue()
        {
            return _getValue();
        }

        /// <summary>
        /// The source is asked for its value on each call, and the result goes straight to the
        /// setter.
        /// </summary>
        public void SetCurrentValue(ILensModificationLongSource source)
        {
            _setValue(source.GetValue());
        }

        /// <summary>
        /// Reset is a setter call with null, so the getter's next result depends on how that
        /// delegate treats null.
        /// </summary>
        public void ResetValue()
        {
            _setValue(null);
        }
    }
}
