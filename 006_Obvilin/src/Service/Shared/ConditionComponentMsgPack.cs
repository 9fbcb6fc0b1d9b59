using MessagePack;

namespace Obvilin.Service.Shared
{
	/// <summary>
	/// A rule or query condition in its MessagePack form, as the rule and observation-query
	/// messages carry it: a combination of conditions, a named condition or one field condition.
	/// </summary>
	[MessagePackObject]
	[Union(0, typeof(ProofChain))]
	[Union(1, typeof(EmptyCondition))]
	[Union(2, typeof(ServiceConfigRecord))]
	public abstract class ConditionComponentMsgPack
	{
	}
}
