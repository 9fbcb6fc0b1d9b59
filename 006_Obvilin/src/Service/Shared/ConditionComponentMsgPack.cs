using MessagePack;

namespace Obvilin.Service.Shared
{
	/// <summary>
	/// A rule or query condition in its MessagePack form, as the rule and observation-query
	/// messages carry it.
	/// </summary>
	[MessagePackObject]
	public abstract class ConditionComponentMsgPack
	{
	}
}
