/*
 * Receives one callback per property kind, so a caller can act on a group's properties with full
 * static types. Each callback gets the group object, the typed group and a lens that reads, sets
 * or resets one named property. It also gets a provider, s, from which replacement values are
 * pulled by name. Only the keyed-collection callback constrains its shape: TShape must implement
 * IBlipDataKeyShape with the same TKey used by the lens, so keys and shapes stay consistent.
 */
namespace Obvilin.Service.Shared.BlipData
{
	public interface IBlipDataGroupPropertyVisitorDispatcher
	{
		void VisitBoolProperty<TGroup>(IHasGroupPath currentGroup, TGroup group, ILensPropBool<TGroup> lens, IBlipDataGroupPropertyVisitorDispatcherModelValues s);
		void VisitBytesProperty<TGroup>(IHasGroupPath currentGroup, TGroup group, ILensPropBytes<TGroup> lens, IBlipDataGroupPropertyVisitorDispatcherModelValues s);
		void VisitDateTimeUTCProperty<TGroup>(IHasGroupPath currentGroup, TGroup group, ILensPropDateTimeUTC<TGroup> lens, IBlipDataGroupPropertyVisitorDispatcherModelValues s);
		void VisitGuidProperty<TGroup>(IHasGroupPath currentGroup, TGroup group, ILensPropGuid<TGroup> lens, IBlipDataGroupPropertyVisitorDispatcherModelValues s);
		void VisitShapeKeyedCollectionProperty<TGroup, TShape, TKey>(IHasGroupPath currentGroup, TGroup group, ILensPropShapeKeyedCollection<TGroup, TShape, TKey> lens, IBlipDataGroupPropertyVisitorDispatcherModelValues s) where TShape : IBlipDataKeyShape<TShape, TKey>;
		void VisitShapeCollectionProperty<TGroup, TShape>(IHasGroupPath currentGroup, TGroup group, ILensPropShapeCollection<TGroup, TShape> lens, IBlipDataGroupPropertyVisitorDispatcherModelValues s);
		void VisitShapeProperty<TGroup, TShape>(IHasGroupPath currentGroup, TGroup group, ILensPropShape<TGroup, TShape> lens, IBlipDataGroupPropertyVisitorDispatcherModelValues s);
		void VisitStringProperty<TGroup>(IHasGroupPath currentGroup, TGroup group, ILensPropString<TGroup> lens, IBlipDataGroupPropertyVisitorDispatcherModelValues s);
		void VisitLongProperty<TGroup>(IHasGroupPath currentGroup, TGroup group, ILensPropLong<TGroup> lens, IBlipDataGroupPropertyVisitorDispatcherModelValues s);
	}
}
