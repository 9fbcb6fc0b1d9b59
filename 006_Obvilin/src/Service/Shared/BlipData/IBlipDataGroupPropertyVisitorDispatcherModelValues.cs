/*
 * Supplies new property values by name, with one source per property kind. The lens
 * SetCurrentValue methods take exactly these source types. A visitor can therefore fetch the
 * source for a property's name and pass it straight to that property's lens.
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

		ILensModificationShapeSource<TShape> GetShapeSource<TShape>(string name);
		ILensModificationShapeCollectionSource<TShape> GetShapeCollectionSource<TShape>(string name);
		ILensModificationShapeKeyedCollectionSource<TShape, TKey> GetShapeKeyedCollectionSource<TShape, TKey>(string name);
	}
}
