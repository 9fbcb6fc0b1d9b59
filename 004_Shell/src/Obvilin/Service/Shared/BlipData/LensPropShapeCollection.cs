/*
 * Binds one list-of-shapes property of a group to a getter and setter delegate, the same pattern
 * the scalar lenses use but with an ImmutableList value.
 */
using System;
using System.Collections.Immutable;

namespace Obvilin.Service.Shared.BlipData
{
    public class LensPropShapeCollection<TGroup, TShape> : ILensPropShapeCollection<TGroup, TShape>
    {
        private readonly Func<ImmutableList<TShape>> _getValue;

        private readonly Action<ImmutableList<TShape>> _setValue;

        private LensPropShapeCollection(TGroup group, string propName, Func<ImmutableList<TShape>> getValue, Action<ImmutableList<TShape>> setValue)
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

        public TGroup Group { get; }

        public string PropName { get; }

        public ImmutableList<TShape> GetCurrentValue()
        {
            return _getValue();
        }

        /// <summary>
        /// The setter receives whatever list the source produces, with no merging into the current
        /// list.
        /// </summary>
        public void SetCurrentValue(ILensModificationShapeCollectionSource<TShape> source)
        {
            _setValue(source.GetValue());
        }

        /// <summary>
        /// Unlike the scalar lenses, reset sends ImmutableList.Empty rather than null, so this
        /// method always hands the setter a list.
        /// </summary>
        public void ResetValue()
        {
            _setValue(ImmutableList<TShape>.Empty);
        }
    }
}
