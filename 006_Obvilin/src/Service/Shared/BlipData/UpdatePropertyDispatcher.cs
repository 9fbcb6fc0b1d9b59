/*
 * Writes values from an IBlipDataGroupPropertyVisitorDispatcherModelValues source back into a
 * group's properties. Each Visit method asks s for a source under the lens's property name and
 * passes it to lens.SetCurrentValue. The two collection visits first check for the incremental
 * value types, so that recorded changes are applied to the current value instead of replacing it.
 * Because those incremental types throw NotSupportedException for every plain getter, visiting any
 * other kind of property with them throws.
 */
namespace Obvilin.Service.Shared.BlipData
{
    /// <summary>
    /// Implements an IBlipDataGroupPropertyVisitorDispatcher that aligns model data based on given model value data.
    /// </summary>
    internal class UpdatePropertyDispatcher : IBlipDataGroupPropertyVisitorDispatcher
    {
        private BlipDataContext _context;

        public UpdatePropertyDispatcher(BlipDataContext context)
        {
            _context = context;
        }

        private string FromVocabularized(string name)
        {
            return VocabularyConversion.FromVocabularyName(this._context, name);
        }

        public void VisitBoolProperty<TGroup>(IHasGroupPath currentGroup, TGroup group, ILensPropBool<TGroup> lens, IBlipDataGroupPropertyVisitorDispatcherModelValues s)
        {
            // Scalar properties have no incremental path, so s must supply the whole value.
            lens.SetCurrentValue(s.GetBoolSource(lens.PropName));
        }

        public void VisitBytesProperty<TGroup>(IHasGroupPath currentGroup, TGroup group, ILensPropBytes<TGroup> lens, IBlipDataGroupPropertyVisitorDispatcherModelValues s)
        {
            lens.SetCurrentValue(s.GetBytesSource(lens.PropName));
        }

        public void VisitDateTimeUTCProperty<TGroup>(IHasGroupPath currentGroup, TGroup group, ILensPropDateTimeUTC<TGroup> lens, IBlipDataGroupPropertyVisitorDispatcherModelValues s)
        {
            lens.SetCurrentValue(s.GetDateTimeUTCSource(lens.PropName));
        }

        public void VisitGuidProperty<TGroup>(IHasGroupPath currentGroup, TGroup group, ILensPropGuid<TGroup> lens, IBlipDataGroupPropertyVisitorDispatcherModelValues s)
        {
            lens.SetCurrentValue(s.GetGuidSource(lens.PropName));
        }

        public void VisitShapeKeyedCollectionProperty<TGroup, TShape, TKey>(IHasGroupPath currentGroup, TGroup group, ILensPropShapeKeyedCollection<TGroup, TShape, TKey> lens, IBlipDataGroupPropertyVisitorDispatcherModelValues s) 
            where TShape : IBlipDataKeyShape<TShape, TKey>
        {
            // For incremental keyed changes, a lens that accepts incremental updates receives the
            // translated change list; any other lens gets the full dictionary, rebuilt by
            // replaying the changes over its current value.
            if (s is BlipDataGroupIncrementalKeyedCollectionValues incsv)
            {
                if (lens.SupportIncrementalUpdates)
                    lens.UpdateIncrementallyUpdatableValue(incsv.GetIncrementalChangesShapeKeyedCollectionSource<TShape, TKey>());
                else
                    lens.SetCurrentValue(incsv.ApplyIncrementalChangesShapeKeyedCollectionSource<TShape, TKey>(lens.GetCurrentValue(), lens.PropName));
            }
            else
                lens.SetCurrentValue(s.GetShapeKeyedCollectionSource<TShape, TKey>(lens.PropName));
        }

        public void VisitShapeCollectionProperty<TGroup, TShape>(IHasGroupPath currentGroup, TGroup group, ILensPropShapeCollection<TGroup, TShape> lens, IBlipDataGroupPropertyVisitorDispatcherModelValues s) 
        {
            // Incremental list changes are replayed over the lens's current list, because the
            // incremental source holds no base value of its own.
            if (s is BlipDataGroupIncrementalCollectionValues incsc)
                lens.SetCurrentValue(incsc.ApplyIncrementalChangesShapeCollectionSource<TShape>(lens.GetCurrentValue(), lens.PropName));
            else
                lens.SetCurrentValue(s.GetShapeCollectionSource<TShape>(lens.PropName));
        }

        public void VisitShapeProperty<TGroup, TShape>(IHasGroupPath currentGroup, TGroup group, ILensPropShape<TGroup, TShape> lens, IBlipDataGroupPropertyVisitorDispatcherModelValues s)
        {
            // Single shapes have no incremental path, so s must provide the whole value, and an
            // incremental values object throws NotSupportedException here.
            lens.SetCurrentValue(s.GetShapeSource<TShape>(lens.PropName));
        }

        public void VisitStringProperty<TGroup>(IHasGroupPath currentGroup, TGroup group, ILensPropString<TGroup> lens, IBlipDataGroupPropertyVisitorDispatcherModelValues s)
        {
            lens.SetCurrentValue(s.GetStringSource(lens.PropName));
        }

        public void VisitLongProperty<TGroup>(IHasGroupPath currentGroup, TGroup group, ILensPropLong<TGroup> lens, IBlipDataGroupPropertyVisitorDispatcherModelValues s)
        {
            lens.SetCurrentValue(s.GetLongSource(lens.PropName));
        }
    }
}
