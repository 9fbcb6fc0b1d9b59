/*
 * Lists the key types a keyed shape collection can use.
 */
namespace Obvilin.Service.Shared.BlipData
{
	public enum BlipDataPropKeyedCollectionKeyType
	{
		Guid,
		String,
		Long,
	}
}
