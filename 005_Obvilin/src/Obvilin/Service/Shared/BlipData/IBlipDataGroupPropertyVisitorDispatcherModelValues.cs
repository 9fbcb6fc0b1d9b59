/*
 * Supplies new values during a property visit: each getter returns a typed modification source for
 * a property name, matching the SetCurrentValue parameter of the corresponding lens.
 */
namespace Obvilin.Service.Shared.BlipData
{
  public interface IBlipDataGroupPropertyVisitorDispatcherModelValues
  {
    ILensModificationBoolSource GetBoolSource(string name);
    ILensModificationBytesSource GetBytesSource(string name);
    ILensModificationDateTimeUTCSource GetDateTimeUTCSource(string name);
    ILensModificationGuidSource GetGuidSource(string name);
    ILensModificationStringSource GetStringSource(string name);
    ILensModificationLongSource GetLongSource(string name);
    /// <summary>
    /// The shape getters are generic, so the caller picks the shape type, and for keyed collections
    /// the key type, for each property.
    /// </summary>
    ILensModificationShapeSource<TShape> GetShapeSource<TShape>(string name);
    ILensModificationShapeCollectionSource<TShape> GetShapeCollectionSource<TShape>(string name);
    ILensModificationShapeKeyedCollectionSource<TShape, TKey> GetShapeKeyedCollectionSource<TShape, TKey>(string name);
  }
}
