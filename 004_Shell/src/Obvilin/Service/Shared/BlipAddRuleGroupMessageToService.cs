/*
 * Message asking the service to create a rule group with an ID, a name and a numeric priority,
 * serialized under MessagePack keys 0 to 2.
 */
using System;
using MessagePack;

namespace Obvilin.Service.Shared;

[MessagePackObject]
public class BlipAddRuleGroupMessageToService : BlipMessageToService
{
	public BlipAddRuleGroupMessageToService(Guid ruleGroupID, String name, long priority)
	{
		RuleGroupID = ruleGroupID;
		Name = name;
		Priority = priority;
	}

	[Key(0)] public Guid RuleGroupID { get; }
	[Key(1)] public String Name { get; }
	[Key(2)] public long Priority { get; }
}
