/*
 * Lists the kinds of change a keyed collection update can carry.
 */
namespace Obvilin.Service.Shared.BlipData
{
	public enum BlipKeyChangeType
	{
		RemoveAll,
		Replace,
		Set,
		Remove,
	}
}
