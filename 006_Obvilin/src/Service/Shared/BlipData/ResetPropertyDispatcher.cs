/*
 * Implements the group property visitor so that visiting a property resets it: each visit method,
 * one per property kind, calls ResetValue on the lens it receives. Passing this dispatcher to a
 * walk over a group's properties therefore returns each of them to its reset value.
 */
using System.Collections.Immutable;

namespace Obvilin.Service.Shared.BlipData
{
    class ResetPropertyDispatcher : IBlipDataGroupPropertyVisitorDispatcher
    {
        /// <summary>
        /// None of the methods read currentGroup, group or the model values; the lens alone decides
        /// what the reset value is.
        /// </summary>
        public void VisitBoolProperty<TGroup>(IHasGroupPath currentGroup, TGroup group, ILensPropBool<TGroup> lens,
            IBlipDataGroupPropertyVisitorDispatcherModelValues s)
        {
            lens.ResetValue();
        }

        public void VisitBytesProperty<TGroup>(IHasGroupPath currentGroup, TGroup group, ILensPropBytes<TGroup> lens,
            IBlipDataGroupPropertyVisitorDispatcherModelValues s)
        {
            // Every property kind resets through the same single call, so each kind the visitor
            // interface gains needs a matching method here.
            lens.ResetValue();
        }

        public void VisitDateTimeUTCProperty<TGroup>(IHasGroupPath currentGroup, TGroup group, ILensPropDateTimeUTC<TGroup> lens,
            IBlipDataGroupPropertyVisitorDispatcherModelValues s)
        {
            lens.ResetValue();
        }

        public void VisitGuidProperty<TGroup>(IHasGroupPath currentGroup, TGroup group, ILensPropGuid<TGroup> lens,
            IBlipDataGroupPropertyVisitorDispatcherModelValues s)
        {
            lens.ResetValue();
        }

        /// <summary>
        /// The where clause repeats the interface method's constraint, as C# requires when
        /// implementing a constrained generic method.
        /// </summary>
        public void VisitShapeKeyedCollectionProperty<TGroup, TShape, TKey>(IHasGroupPath currentGroup, TGroup group,
            ILensPropShapeKeyedCollection<TGroup, TShape, TKey> lens, IBlipDataGroupPropertyVisitorDispatcherModelValues s)
            where TShape : IBlipDataKeyShape<TShape, TKey>
        {
            lens.ResetValue();
        }

        public void VisitShapeCollectionProperty<TGroup, TShape>(IHasGroupPath currentGroup, TGroup group, ILensPropShapeCollection<TGroup, TShape> lens,
            IBlipDataGroupPropertyVisitorDispatcherModelValues s)
        {
            lens.ResetValue();
        }

        public void VisitShapeProperty<TGroup, TShape>(IHasGroupPath currentGroup, TGroup group, ILensPropShape<TGroup, TShape> lens,
            IBlipDataGroupPropertyVisitorDispatcherModelValues s)
        {
            lens.ResetValue();
        }

        public void VisitStringProperty<TGroup>(IHasGroupPath currentGroup, TGroup group, ILensPropString<TGroup> lens,
            IBlipDataGroupPropertyVisitorDispatcherModelValues s)
        {
            lens.ResetValue();
        }

        public void VisitLongProperty<TGroup>(IHasGroupPath currentGroup, TGroup group, ILensPropLong<TGroup> lens,
            IBlipDataGroupPropertyVisitorDispatcherModelValues s)
        {
            lens.ResetValue();
        }
    }
}
