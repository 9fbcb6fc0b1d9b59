/*
 * Defines MessagePack requests sent to the service: deleting an IP list, rule group or rule by
 * GUID, detecting the transport type, and editing IP list entries. Each message keeps its fields
 * as get-only properties at fixed key indexes, filled through the constructor.
 */
using MessagePack;
using System;
using System.Collections.Generic;

namespace Obvilin.Service.Shared
{
#pragma warning disable CA1812 // Never instantiated; this is just the message set for communications

	[MessagePackObject]
	public class BlipDeleteIPListMessageToService : BlipMessageToService
	{
		public BlipDeleteIPListMessageToService(Guid listID)
		{
			ListID = listID;
		}

		[Key(0)]
		public Guid ListID { get; }
	}

	[MessagePackObject]
	public class BlipDeleteRuleGroupMessageToService : BlipMessageToService
	{
		public BlipDeleteRuleGroupMessageToService(Guid ruleGroupID)
		{
			RuleGroupID = ruleGroupID;
		}

		[Key(0)]
		public Guid RuleGroupID { get; }
	}

	[MessagePackObject]
	public class BlipDeleteRuleMessageToService : BlipMessageToService
	{
		public BlipDeleteRuleMessageToService(Guid ruleID)
		{
			RuleID = ruleID;
		}

		[Key(0)]
		public Guid RuleID { get; }
	}

	/// <summary>
	/// Carries only one bool at key 0 and no other data.
	/// </summary>
	[MessagePackObject]
	public class BlipDetectTransportTypeMessageToService : BlipMessageToService
	{
		public BlipDetectTransportTypeMessageToService(bool unusedPadding)
		{
			UnusedPadding = unusedPadding;
		}

		[Key(0)]
		public bool UnusedPadding { get; }
	}

	[MessagePackObject]
	public class BlipEditIPListEntryMessageToService : BlipMessageToService
	{
		/// <summary>
		/// Carries a single list ID and a single description together with any number of entry IDs.
		/// </summary>
		public BlipEditIPListEntryMessageToService(Guid listID, IReadOnlyList<Guid> entryIDs, string newDescription)
		{
			ListID = listID;
			EntryIDs = entryIDs;
			NewDescription = newDescription;
		}

		[Key(0)]
		public Guid ListID { get; }

		[Key(1)]
		public IReadOnlyList<Guid> EntryIDs { get; }

		[Key(2)]
		public string NewDescription { get; }
	}
#pragma warning restore CA1812
}
