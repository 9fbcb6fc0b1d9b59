/*
 * Navigates BlipDataGroup trees and dispatches their properties by kind. A group dispatcher finds
 * a named subgroup or lists all subgroups, pairing each with the dispatcher that handles it, so
 * traversal can continue one level down. It hands properties to a property visitor, which has one
 * method per property kind; each method receives the group, the typed group object, a lens for the
 * property and a model-values provider. The provider returns modification sources by name, each
 * typed to match a lens's SetCurrentValue parameter.
 */
using System.Collections.Generic;

namespace Obvilin.Service.Shared.BlipData;

public interface IBlipDataGroupVisitorDispatcher
{
    (BlipDataGroup, IBlipDataGroupVisitorDispatcher)? FindSubGroup(BlipDataGroup currentGroup, string group);

    /// <summary>
    /// Each pair carries the dispatcher to use for that subgroup, so a recursive walk switches
    /// dispatchers as it descends.
    /// </summary>
    IEnumerable<(BlipDataGroup, IBlipDataGroupVisitorDispatcher)> EnumerateSubGroups(BlipDataGroup currentGroup);

    /// <summary>
    /// The values argument is passed through to the visitor so it can fetch a modification source
    /// for each property by name.
    /// </summary>
    void VisitProperties(BlipDataGroup currentGroup, IBlipDataGroupPropertyVisitorDispatcher propertyVisitor, IBlipDataGroupPropertyVisitorDispatcherModelValues values);

    /// <summary>
    /// Works like VisitProperties but restricts the visit to the property named propertyName.
    /// </summary>
    void VisitSpecificProperty(BlipDataGroup currentGroup, string propertyName, IBlipDataGroupPropertyVisitorDispatcher propertyVisitor, IBlipDataGroupPropertyVisitorDispatcherModelValues values);
}

public interface IBlipDataGroupPropertyVisitorDispatcher
{
    void VisitBoolProperty<TGroup>(BlipDataGroup currentGroup, TGroup group, ILensPropBool<TGroup> lens, IBlipDataGroupPropertyVisitorDispatcherModelValues s);

    void VisitBytesProperty<TGroup>(BlipDataGroup currentGroup, TGroup group, ILensPropBytes<TGroup> lens, IBlipDataGroupPropertyVisitorDispatcherModelValues s);

    void VisitDateTimeUTCProperty<TGroup>(BlipDataGroup currentGroup, TGroup group, ILensPropDateTimeUTC<TGroup> lens, IBlipDataGroupPropertyVisitorDispatcherModelValues s);

    void VisitGuidProperty<TGroup>(BlipDataGroup currentGroup, TGroup group, ILensPropGuid<TGroup> lens, IBlipDataGroupPropertyVisitorDispatcherModelValues s);

    /// <summary>
    /// Only this method constrains TShape, tying the shape to its key type through IKeyedShape.
    /// </summary>
    void VisitShapeKeyedCollectionProperty<TGroup, TShape, TKey>(BlipDataGroup currentGroup, TGroup group, ILensPropShapeKeyedCollection<TGroup, TShape, TKey> lens, IBlipDataGroupPropertyVisitorDispatcherModelValues s)
        where TShape : IKeyedShape<TShape, TKey>;

    void VisitShapeCollectionProperty<TGroup, TShape>(BlipDataGroup currentGroup, TGroup group, ILensPropShapeCollection<TGroup, TShape> lens, IBlipDataGroupPropertyVisitorDispatcherModelValues s);

    void VisitShapeProperty<TGroup, TShape>(BlipDataGroup currentGroup, TGroup group, ILensPropShape<TGroup, TShape> lens, IBlipDataGroupPropertyVisitorDispatcherModelValues s);

    void VisitStringProperty<TGroup>(BlipDataGroup currentGroup, TGroup group, ILensPropString<TGroup> lens, IBlipDataGroupPropertyVisitorDispatcherModelValues s);

    void VisitLongProperty<TGroup>(BlipDataGroup currentGroup, TGroup group, ILensPropLong<TGroup> lens, IBlipDataGroupPropertyVisitorDispatcherModelValues s);
}

public interface IBlipDataGroupPropertyVisitorDispatcherModelValues
{
    /// <summary>
    /// Each getter pairs with one lens kind; for example, GetBoolSource yields the source that
    /// ILensPropBool.SetCurrentValue accepts.
    /// </summary>
    ILensModificationBoolSource GetBoolSource(string name);

    ILensModificationBytesSource GetBytesSource(string name);

    ILensModificationDateTimeUTCSource GetDateTimeUTCSource(string name);

    ILensModificationGuidSource GetGuidSource(string name);

    ILensModificationStringSource GetStringSource(string name);

    ILensModificationLongSource GetLongSource(string name);

    ILensModificationShapeSource<TShape> GetShapeSource<TShape>(string name);

    ILensModificationShapeCollectionSource<TShape> GetShapeCollectionSource<TShape>(string name);

    ILensModificationShapeKeyedCollectionSource<TShape, TKey> GetShapeKeyedCollectionSource<TShape, TKey>(string name);
}
