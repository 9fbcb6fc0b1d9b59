/*
 * Presents one named nullable Guid of a group as a lens over caller-supplied delegates. Only
 * Create can construct it. SetCurrentValue forwards whatever the modification source returns.
 */
namespace Obvilin.Service.Shared.BlipData
{
    using System.Reactive.Subjects;
    using System;
    using System.Reactive.Linq;

    public class LensPropGuid<TGroup> : ILensPropGuid<TGroup>
    {
        LensPropGuid(TGroup group, string propName, Func<Guid?> getValue, Action<Guid?> setValue)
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

        readonly Func<Guid?> _getValue;
        readonly Action<Guid?> _setValue;

        public TGroup Group { get; }
        public string PropName { get; }
        public Guid? GetCurrentValue() => _getValue();
        public void SetCurrentValue(ILensModificationGuidSource source) => _setValue(source.GetValue());
        /// <summary>
        /// Reset forwards null, not an empty Guid, to the setter.
        /// </summary>
        public void ResetValue() => _setValue(null);
    }
}
