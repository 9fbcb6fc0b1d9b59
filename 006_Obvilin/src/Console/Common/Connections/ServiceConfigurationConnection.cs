/*
 * Declares a live connection to a service. Callers can stop it, trigger license checks, pair or
 * unpair an account, start upgrades, change MaxMind settings, ask for RTT and send typed messages.
 * Status, log lines, announcements and incoming messages arrive as observables.
 */
using System;
using System.Collections.Immutable;

using Obvilin.Service.Shared;
using Obvilin.Core.Common;
using Obvilin.Backend.Client;
using NodaTime;
using Obvilin.RelayCommunicationCommon;
using Obvilin.BlipData.ObvilinService.Client;
using System.Reactive.Linq;

namespace Obvilin.Console.Common.Connections
{
	/// <summary>
	/// The constraint TMessage : TBase limits each requested sequence to subtypes of the base
	/// message type.
	/// </summary>
	internal interface IGetPipedMessageSequence<TBase>
	{
		IObservable<TMessage> GetPipedMessageSequence<TMessage>() where TMessage : TBase;
	}

	public interface IServiceConfigurationConnection
	{
		void Stop();

		ICurrentValue<UdpAnnouncementSignedDataModel> MostRecentAnnouncementInfo { get; }
		void TriggerCheckLicense();
		void PerformAccountUnpairing();
		void PerformAccountPairing(string pairingKey, bool remember);
		string DebugConnectionIdentity { get; }
		IObservable<ILampStatus> ReadableConnectionStatus { get; }

		IObservable<ImmutableList<string>> LogLines { get; }

		IObservable<TBlip> GetMessageSequence<TBlip>() where TBlip : BlipMessageFromService;

		void UpdateUp(string upgradeStatusID);
		void StartUpgrade(string releaseID);

		void UpdateMaxMind(BlipChangeMaxMindSettingsMessageToService blipChangeMaxMindSettingsMessageToService);

		void AskForRTT();

		void SendMessage<TBlip>(TBlip blip) where TBlip : BlipMessageToService;
	}
}
