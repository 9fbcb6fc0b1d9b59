using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;

using Obvilin.Service.Shared;
using Obvilin.RelayCommunicationCommon;
using Obvilin.BlipData.ObvilinService.Client;

namespace Obvilin.Console.Common.Connections
{
	public enum ServiceConfigurationPhase
	{
		Unknown,
		BlankSlate, //The target service doesn't have service configuration ID. We've connected to it, but are not logged in.
		ReadyForSetup, //Target service doesn't have service configuration ID, but we're logged in.
		Configured
	}

	/// <summary>
	/// Tells us what we know about the connected service. Only one instance of this
	/// should be used - subscribe to hub events and assign them directly to fields
	/// </summary>
	internal interface IConnectedServiceMirror
	{
		/// <summary>
		/// Settable mirror fields that hold the latest known state of the connected service.
		/// </summary>
		ReconstructedUpgradeStatus ReconstructedUpgradeStatus { get; set; }

		string EndpointText { get; set; }

		(IReadOnlyList<BlipMetric> Metrics, DateTime HappenedAt)? LatestKnownMetrics { get; set; }

		BlipHelloFromService LatestBlipHello { get; set; }

		X509Certificate2 LatestSeenAndValidatedCertificate { get; set; }
		bool IsConnected { get; set; }

		string LatestState { get; set; }

		IBlipClientAuthenticationIdentity AuthenticatedIdentity { get; set; }
		/// <summary>
		/// Null when no permission has been resolved for the current identity.
		/// </summary>
		AuthenticationTicketUserPermission? EffectiveUserPermission { get; set; }

		string DebugBlipDataModel { get; set; }

		Root ObvilinServiceBlipDataModel { get; set; }

		ILampStatus ReadableConnectionStatus { get; set; }
	}
}
