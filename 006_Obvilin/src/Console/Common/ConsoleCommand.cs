/*
 * Provides a status command, a one-shot flag, records for verified authentication tickets and a
 * serializable pair of metrics and health. StatusConsoleCommand.Execute sets up a completion
 * source for metrics, which a background task cancels once the configured timeout elapses.
 * AuthenticationTicketInformation pairs a ticket with its MessagePack bytes and its verified data,
 * and is built only through TryCreate. It passes its own lock to two SingleUseFlag instances, so
 * both flags are set and consumed under one monitor.
 */
using Sodium;
using Obvilin.Console.Common;
using Obvilin.RelayCommunicationCommon;
using Obvilin.Service.Shared;
using Obvilin.UdpAnnouncementReceiver;
using System;
using System.Net.Http;
using System.Net.WebSockets;
using System.Reactive.Linq;
using System.Threading.Tasks;
using NodaTime;
using NodaTime.Text;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using Obvilin.Backend.Client;
using Obvilin.Backend.Client.Encryption;
using MessagePack;
using System.Security.Cryptography;
using MessagePack.Formatters;
using Obvilin.Known;
using Microsoft.Extensions.ObjectPool;
using System.Threading.Tasks.Sources;
using Obvilin.RelayCommunicationCommon.Shared;
using Obvilin.Service.Shared.TestProgram;

namespace Obvilin.Console.Common
{
	internal class StatusConsoleCommand
	{
		public async Task<StatusConsoleCommandResult> Execute(ObvilinServiceTarget obvilinServiceTarget)
		{
			var state = new MutableCurrentValue<WebSocketState>(WebSocketState.None);

			var metricsTcs = new TaskCompletionSource<BlipMetricList>();
			// The background task cancels metricsTcs after Timeouts.GetTimeoutTimeSpan().
			// TrySetCanceled does nothing if the source has already completed, so a result set
			// first still stands.
			_ = Task.Run(async () =>
			{
				await Task.Delay(Timeouts.GetTimeoutTimeSpan());
				metricsTcs.TrySetCanceled();
			});

			var clientAuthenticationHandler = new BlipClientAuthenticationHandlerLoopback();

			return new StatusConsoleCommandResult(null);
		}

		internal class StatusConsoleCommandResult
		{
			public BlipMetricList? Metrics { get; }

			public StatusConsoleCommandResult(BlipMetricList? metrics)
			{
				Metrics = metrics;
			}
		}
	}

	/// <summary>
	/// Each Set arms the flag and the next Get consumes it; for example, Set, Get, Get yields true,
	/// then false.
	/// </summary>
	internal class SingleUseFlag
	{
		private readonly object _lock;
		private bool _flag;

		public SingleUseFlag(object @lock)
		{
			_lock = @lock;
		}

		public void Set()
		{
			lock (_lock)
			{
				_flag = true;
			}
		}

		public bool Get()
		{
			// The unlocked read lets Get return false without taking the lock when the flag is
			// clear. The second check under the lock ensures only one caller consumes a given Set.
			if (_flag)
			{
				lock (_lock)
				{
					if (_flag)
					{
						_flag = false;
						return true;
					}
				}
			}
			return false;
		}
	}

	internal class AuthenticationTicketInformation
	{
		/// <summary>
		/// Both SingleUseFlag properties share this lock, so their Set and Get calls serialize on
		/// one monitor.
		/// </summary>
		private readonly object _lock = new object();

		private AuthenticationTicketInformation(AuthenticationTicketData data, AuthenticationTicket ticket, byte[] bytesRepresentation, Guid? originalTicketID = null)
		{
			Data = data;
			TicketRepresentation = ticket;
			BytesRepresentation = bytesRepresentation;
			FakeNeedsRenewalFlag = new(_lock);
			FakeInterpretRenewalAsFailedFlag = new(_lock);
			IsRenewalOfTicketID = originalTicketID;
		}

		internal Guid? IsRenewalOfTicketID { get; }

		internal SingleUseFlag FakeNeedsRenewalFlag { get; }
		internal SingleUseFlag FakeInterpretRenewalAsFailedFlag { get; }

		public AuthenticationTicket TicketRepresentation { get; }
		public AuthenticationTicketData Data { get; }
		public byte[] BytesRepresentation { get; }

		/// <summary>
		/// Deserializes the ticket from the given bytes and keeps that same array as its byte form.
		/// Returns null if deserialization or verification throws, or if the signature check fails.
		/// </summary>
		public static AuthenticationTicketInformation? TryCreate(byte[] bytesRepresentation, RSA authorityRsa)
		{
			try
			{
				var ticket = MessagePackSerializer.Deserialize<AuthenticationTicket>(bytesRepresentation, cancellationToken: default);
				var (isValid, data) = ticket.UnwrapAndVerifySignedData(authorityRsa);
				if (isValid)
					return new AuthenticationTicketInformation(data!, ticket, bytesRepresentation, null);
			}
			catch
			{

			}
			return null;
		}

		public static AuthenticationTicketInformation? TryCreate(byte[] bytesRepresentation, IRSAAlternatives authorityRsa)
		{
			try
			{
				var ticket = MessagePackSerializer.Deserialize<AuthenticationTicket>(bytesRepresentation, cancellationToken: default);
				var (isValid, data) = ticket.UnwrapAndVerifySignedData(authorityRsa);
				if (isValid)
					return new AuthenticationTicketInformation(data!, ticket, bytesRepresentation, null);
			}
			catch
			{

			}
			return null;
		}

		/// <summary>
		/// Serializes the ticket to get its byte form and then verifies it. Any exception or failed
		/// verification gives null.
		/// </summary>
		public static AuthenticationTicketInformation? TryCreate(AuthenticationTicket ticket, RSA authorityRsa)
		{
			try
			{
				var bytesRepresentation = MessagePackSerializer.Serialize(ticket, cancellationToken: default);
				var (isValid, data) = ticket.UnwrapAndVerifySignedData(authorityRsa);
				if (isValid)
					return new AuthenticationTicketInformation(data!, ticket, bytesRepresentation, null);
			}
			catch
			{

			}
			return null;
		}

		/// <summary>
		/// This is the only overload that records originalTicketID, exposed as IsRenewalOfTicketID;
		/// the others leave it null.
		/// </summary>
		public static AuthenticationTicketInformation? TryCreate(AuthenticationTicket ticket, IRSAAlternatives authorityRsa, Guid? originalTicketID = null)
		{
			try
			{
				var bytesRepresentation = MessagePackSerializer.Serialize(ticket, cancellationToken: default);
				var (isValid, data) = ticket.UnwrapAndVerifySignedData(authorityRsa);
				if (isValid)
					return new AuthenticationTicketInformation(data!, ticket, bytesRepresentation, originalTicketID);
			}
			catch
			{

			}
			return null;
		}
	}

	/// <summary>
	/// Keys 0 and 1 fix the MessagePack array positions of Metrics and HealthCheckStatus.
	/// </summary>
	[MessagePackObject]
	public class MetricsAndHealth
	{
		public MetricsAndHealth(BlipMetricList metrics, HealthCheckStatus? healthCheckStatus)
		{
			Metrics = metrics;
			HealthCheckStatus = healthCheckStatus;
		}

		[Key(0)]
		public BlipMetricList Metrics { get; }

		[Key(1)]
		public HealthCheckStatus? HealthCheckStatus { get; }
	}
}
