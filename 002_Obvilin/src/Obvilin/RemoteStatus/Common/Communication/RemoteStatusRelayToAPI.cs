/*
 * MessagePack contracts for relay ban data: a ban info lists providers and ban instructions, and
 * each instruction holds provider conditions, an end time, a filtered IP range and flags.
 * MessagePackMember IDs fix each member's position in the serialized form, so existing IDs must
 * not be renumbered.
 */
namespace Obvilin.RemoteStatus.Common.Communication {
	using MsgPack.Serialization;
	using System;

	[RelayEnumAttribute]
	public class RemoteStatusRelayBanInfo : RelayBanInfoBase {
		[MessagePackMemberAttribute(0)]

		public string[] Providers { get; set; }
		[MessagePackMemberAttribute(1)]

		public RemoteStatusRelayBanInstruction[] Bans { get; set; }
		/// <summary>
		/// Matches RemoteStatusRelayBanInfoOld at IDs 0 and 1 and adds Rules and InfoKeys at 2 and
		/// 3, so both types share the same two leading members.
		/// </summary>
		[MessagePackMemberAttribute(2)]
		public string[] Rules { get; set; }
		[MessagePackMemberAttribute(3)]
		public string[] InfoKeys { get; set; }
	}

	[RelayEnumAttribute]
	public class RemoteStatusRelayBanInfoOld : RelayBanInfoBase {
		[MessagePackMemberAttribute(0)]

		public string[] Providers { get; set; }
		[MessagePackMemberAttribute(1)]

		public RemoteStatusRelayBanInstruction[] Bans { get; set; }
	}

	[RelayEnumAttribute]
	public class RemoteStatusRelayBanInstruction {
		[MessagePackMemberAttribute(0)]
		public RemoteStatusRelayBanInstructionProviderCondition[] ProviderConditions { get; set; }
		/// <summary>
		/// The name states UTC, but nothing in this type converts the value or checks its
		/// DateTimeKind.
		/// </summary>
		[MessagePackMemberAttribute(1)]
		public DateTime EndDateUTC { get; set; }
		[MessagePackMemberAttribute(2)]
		public RemoteStatusRelayIPRange FilteredIPRange { get; set; }
		[MessagePackMemberAttribute(3)]
		public bool FromBlacklist { get; set; }
		[MessagePackMemberAttribute(4)]
		public bool Reportable { get; set; }
		/// <summary>
		/// NilImplication.MemberDefault makes a nil value in this slot deserialize as false.
		/// </summary>
		[MessagePackMemberAttribute(5, NilImplication = NilImplication.MemberDefault)]
		public bool SupportsForgivingBlock { get; set; }

	}
	[RelayEnumAttribute]
	public class RemoteStatusRelayBanInstructionProviderCondition {
		[MessagePackMemberAttribute(0)]
		public int Provider { get; set; }
		[MessagePackMemberAttribute(1)]
		public int Rule { get; set; }
		[MessagePackMemberAttribute(2)]
		public string CountryCodeIfCountryBlock { get; set; }
	}
}
