/*
 * Exposes one named immutable list of shapes from a group through getter and setter delegates,
 * built only via Create. Updates replace the whole list with the one the modification source
 * provides; no per-item changes happen here.
 */
namespace Obvilin.Service.Shared.BlipData
{
    using System.Collections.Immutable;

    using System.Reactive.Subjects;
    using System;
    using System.Reactive.Linq;

    public class LensPropShapeCollection<TGroup, TShape> : ILensPropShapeCollection<TGroup, TShape>
    {
        LensPropShapeCollection(TGroup group, string propName, Func<ImmutableList<TShape>> getValue, Action<ImmutableList<TShape>> setValue)
        {
            _getValue = getValue;
            _setValue = setValue;
            Group = group;
            PropName = propName;
        }

        public static ILensPropShapeCollection<TGroup, TShape> Create(TGroup group, string propName, Func<ImmutableList<TShape>> getValue, Action<ImmutableList<TShape>> setValue)
        {
            return new LensPropShapeCollection<TGroup, TShape>(group, propName, getValue, setValue);
        }

        readonly Func<ImmutableList<TShape>> _getValue;
        readonly Action<ImmutableList<TShape>> _setValue;

        public TGroup Group { get; }
        public string PropName { get; }
        public ImmutableList<TShape> GetCurrentValue() => _getValue();
        public void SetCurrentValue(ILensModificationShapeCollectionSource<TShape> source) => _setValue(source.GetValue());
        /// <summary>
        /// Unlike the scalar lenses, reset writes an empty list instead of null, so readers after a
        /// reset see no items rather than a null list.
        /// </summary>
        public void ResetValue() => _setValue(ImmutableList<TShape>.Empty);
    }
}
