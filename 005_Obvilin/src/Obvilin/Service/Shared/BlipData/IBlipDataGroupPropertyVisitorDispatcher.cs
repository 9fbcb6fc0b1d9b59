/*
 * Visitor over the typed properties of a data group, with one Visit method per property kind. Each
 * call receives the group being walked, the typed group object, a lens that reads, sets and resets
 * that property, and a provider of new model values looked up by property name. Because the lens
 * type differs per method, an implementation gets the property's value type statically.
 */
namespace Obvilin.Service.Shared.BlipData
{
  public interface IBlipDataGroupPropertyVisitorDispatcher
  {
    void VisitBoolProperty<TGroup>(BlipDataGroup currentGroup, TGroup group, ILensPropBool<TGroup> lens, IBlipDataGroupPropertyVisitorDispatcherModelValues s);
    void VisitBytesProperty<TGroup>(BlipDataGroup currentGroup, TGroup group, ILensPropBytes<TGroup> lens, IBlipDataGroupPropertyVisitorDispatcherModelValues s);
    void VisitDateTimeUTCProperty<TGroup>(BlipDataGroup currentGroup, TGroup group, ILensPropDateTimeUTC<TGroup> lens, IBlipDataGroupPropertyVisitorDispatcherModelValues s);
    void VisitGuidProperty<TGroup>(BlipDataGroup currentGroup, TGroup group, ILensPropGuid<TGroup> lens, IBlipDataGroupPropertyVisitorDispatcherModelValues s);
    /// <summary>
    /// Keyed collections also carry a key type, and the shape must implement IShapeKeyed2 over that
    /// same key, matching the keyed lens and its modification source.
    /// </summary>
    void VisitShapeKeyedCollectionProperty<TGroup, TShape, TKey>(BlipDataGroup currentGroup, TGroup group, ILensPropShapeKeyedCollection<TGroup, TShape, TKey> lens, IBlipDataGroupPropertyVisitorDispatcherModelValues s)
      where TShape : IShapeKeyed2<TShape, TKey>;
    /// <summary>
    /// The shape-based methods are generic over TShape, so one visitor handles any shape type.
    /// </summary>
    void VisitShapeCollectionProperty<TGroup, TShape>(BlipDataGroup currentGroup, TGroup group, ILensPropShapeCollection<TGroup, TShape> lens, IBlipDataGroupPropertyVisitorDispatcherModelValues s);
    void VisitShapeProperty<TGroup, TShape>(BlipDataGroup currentGroup, TGroup group, ILensPropShape<TGroup, TShape> lens, IBlipDataGroupPropertyVisitorDispatcherModelValues s);
    void VisitStringProperty<TGroup>(BlipDataGroup currentGroup, TGroup group, ILensPropString<TGroup> lens, IBlipDataGroupPropertyVisitorDispatcherModelValues s);
    void VisitLongProperty<TGroup>(BlipDataGroup currentGroup, TGroup group, ILensPropLong<TGroup> lens, IBlipDataGroupPropertyVisitorDispatcherModelValues s);
  }
}
