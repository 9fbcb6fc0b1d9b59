/*
 * Defines the root type for messages sent to the service, plus its authentication message, both
 * serialized with MessagePack. The Union attributes map each integer tag to one subclass. A value
 * serialized as BlipMessageToService therefore carries that tag and deserializes back into the
 * matching subclass. Each subclass lays out its fields by integer Key, so the wire format depends
 * on those numbers rather than on property names.
 */
using MessagePack;
using Obvilin.Service.Shared;
using Obvilin.Core.Common;

namespace Obvilin.Service.Shared
{
	// The tags are the wire discriminators, and both ends must use the same table. Changing or
	// reusing a number makes a peer decode a message as a different type, so a new message type
	// needs its own unused tag.
	[MessagePackObject]
	[Union(0, typeof(BlipAuthenticateMessageToService))]
	[Union(1, typeof(BlipSubscribeToMessageToService))]
	[Union(2, typeof(BlipTestWriteMessageToService))]
	[Union(3, typeof(BlipOperationalCommandMessageToService))]
	[Union(4, typeof(BlipQueryMetricsMessageToService))]
	[Union(5, typeof(BlipAuthenticateRespondToChallengeMessageToService))]
	[Union(6, typeof(BlipPairWithAccountMessageToService))]
	[Union(7, typeof(BlipUnpairWithAccountMessageToService))]
	[Union(8, typeof(BlipAddToIPListMessageToService))]
	[Union(9, typeof(BlipRemoveFromIPListMessageToService))]
	[Union(10, typeof(BlipAddIPListMessageToService))]
	[Union(11, typeof(BlipSetRuleMessageToService))]
	[Union(12, typeof(BlipDeleteRuleMessageToService))]
	[Union(13, typeof(BlipSwapRulesMessageToService))]
	[Union(14, typeof(BlipAddRuleGroupMessageToService))]
	[Union(15, typeof(BlipSwapRuleGroupsMessageToService))]
	[Union(16, typeof(BlipRenameRuleGroupMessageToService))]
	[Union(17, typeof(BlipMoveRuleGroupMessageToService))]
	[Union(18, typeof(BlipMoveRuleMessageToService))]
	[Union(19, typeof(BlipDeleteRuleGroupMessageToService))]
	[Union(20, typeof(BlipChangeMaxMindSettingsMessageToService))]
	[Union(21, typeof(BlipChangeSetBlockingProviderSettingsMessageToService))]
	[Union(22, typeof(BlipRenameIPListMessageToService))]
	[Union(23, typeof(BlipDeleteIPListMessageToService))]
	[Union(24, typeof(BlipEditIPListEntryMessageToService))]
	[Union(25, typeof(BlipShunAuthenticationMessageToService))]
	[Union(26, typeof(BlipMeasureRelayRTTMessageToService))]
	[Union(27, typeof(BlipChangeAllowLoopbackMessageToService))]
	[Union(28, typeof(BlipPardonIPAddressMessageToService))]
	[Union(29, typeof(BlipChangeGlobalBlockListSettingsMessageToService))]
	[Union(30, typeof(BlipQueryObservationsMessageToService))]
	[Union(31, typeof(BlipTriggerLicenseCheckMessageToService))]
	[Union(32, typeof(BlipSimulateUnlicensedMessageToService))]
	[Union(33, typeof(BlipSetRDPDetectorSettingsMessageToService))]
	[Union(34, typeof(BlipTriggerCertificateRenewMessageToService))]
	[Union(35, typeof(BlipDetectTransportTypeMessageToService))]
	[Union(36, typeof(BlipSetSMTPSettingsMessageToService))]
	[Union(37, typeof(BlipVerifySMTPSettingsMessageToService))]
	[Union(38, typeof(BlipSendTestMailMessageToService))]
	[Union(39, typeof(BlipSetReportRecipientsMessageToService))]
	[Union(40, typeof(BlipSendReportNowMessageToService))]
	[Union(41, typeof(BlipLookupIPActivityInfoMessageToService))]
	[Union(42, typeof(BlipAccessReportQueryMessageToService))]
	[Union(43, typeof(BlipAddMultiToIPListMessageToService))]
	[Union(44, typeof(BlipPrepareSpecificVersionUpgradeMessageToService))]
	[Union(45, typeof(BlipStartVersionUpgradePreflightMessageToService))]
	[Union(46, typeof(BlipFinishVersionUpgradePreflightMessageToService))]
	[Union(47, typeof(BlipPokeHealthCheckMessageToService))]
	[Union(48, typeof(BlipTriggerUpdateCheckMessageToService))]
	[Union(49, typeof(BlipUpdateDistributedBlockSettingsMessageToService))]
	[Union(50, typeof(BlipUpdateNodeIdentityExtraInformationMessageToService))]
	[Union(51, typeof(BlipUpdateAccountIPListOptMessageToService))]
	[Union(52, typeof(BlipUpdateSharedBlockSettingsMessageToService))]
	[Union(53, typeof(BlipForgiveSharedBlockGloballyMessageToService))]
	[Union(54, typeof(BlipForgiveSharedBlockLocallyOnlyMessageToService))]
	public abstract class BlipMessageToService
	{
		// The base is abstract with a protected constructor, so only the subclasses listed in the
		// union are ever instantiated and sent.
		protected BlipMessageToService()
		{
		}
	}

	[MessagePackObject]
	public class BlipAuthenticateMessageToService : BlipMessageToService
	{
		/// <summary>
		/// The properties are get-only, so deserialization has to supply their values through this
		/// constructor.
		/// </summary>
		public BlipAuthenticateMessageToService(
			string mechanism,
			string token)
		{
			Mechanism = mechanism;
			Token = token;
		}

		/// <summary>
		/// Integer keys serialize the object as a MessagePack array: Mechanism is element 0 and
		/// Token element 1. Renumbering or reordering the keys changes what existing peers read.
		/// </summary>
		[Key(0)]
		public string Mechanism { get; }

		[Key(1)]
		public string Token { get; }
	}
}
