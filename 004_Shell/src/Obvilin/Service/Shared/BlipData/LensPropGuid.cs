/*
 * Wraps one nullable Guid property of a group as a lens: reads and writes go through the supplied
 * delegates, while Group and PropName only describe which property this is.
 */
using System;

namespace Obvilin.Service.Shared.BlipData
{
    public class LensPropGuid<TGroup> : ILensPropGuid<TGroup>
    {
        private readonly Func<Guid?> _getValue;

        private readonly Action<Guid?> _setValue;

        private LensPropGuid(TGroup group, string propName, Func<Guid?> getValue, Action<Guid?> setValue)
        {
            _getValue = getValue;
            _setValue = setValue;
            Group = group;
            PropName = propName;
        }

        public static ILensPropGuid<TGroup> Create(TGroup group, string propName, Func<Guid?> getValue, Action<Guid?> setValue)
        {
            return new LensPropGuid<TGroup>(group, propName, getValue, setValue);
        }

        public TGroup Group { get; }

        public string PropName { get; }

        public Guid? GetCurrentValue()
        {
            return _getValue();
        }

        public void SetCurrentValue(ILensModificationGuidSource source)
        {
            _setValue(source.GetValue());
        }

        public void ResetValue()
        {
            // Reset passes null to the setter, the same value the scalar lenses all use for a
            // cleared property.
            _setValue(null);
        }
    }
}
