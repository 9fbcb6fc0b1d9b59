/*
 * Builds a WebSocket BlipClient for a service target, together with its transport and serial
 * authentication handler. A server certificate is accepted only when the directory server, queried
 * by thumbprint, returns a response whose NodeID has a value. Each accepted certificate is then
 * published through LatestSeenAndValidatedCertificate. A requested port outside the allowed range
 * falls back to the default.
 */
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Net.WebSockets;
using System.Net.Security;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using MessagePack;
using Obvilin.Backend.Client;
using Obvilin.Service.Shared;

namespace Obvilin.Console.Common
{
	internal class ConfiguredBlipClient
	{
		public const ushort DefaultPort = 8777;
		public const ushort AllowedPortRangeStart = 8700;
		public const ushort AllowedPortRangeEnd = 8900;

		public ConfiguredBlipClient(BlipClient client, ICurrentValue<X509Certificate2> latestSeenAndValidatedCertificate)
		{
			Client = client;
			LatestSeenAndValidatedCertificate = latestSeenAndValidatedCertificate;
		}
		public BlipClient Client { get; }
		public ICurrentValue<X509Certificate2> LatestSeenAndValidatedCertificate { get; }

		/// <summary>
		/// The range check is inclusive. For example, 8800 is kept, 8650 becomes 8777, and null
		/// becomes 8777.
		/// </summary>
		public static ushort GetValidSpecialPort(ushort? specialPort)
		{
			if (specialPort != null)
			{
				var special = specialPort.Value;
				if (special >= AllowedPortRangeStart && special <= AllowedPortRangeEnd)
				{
					return special;
				}
			}
			return DefaultPort;
		}

		public static (ConfiguredBlipClient ConfiguredBlipClient, BlipMessageHandlerBlipClientTransport Transport, IBlipClientSerialAuthenticationHandler ClientSerialAuthHandler) Get(ObvilinServiceTarget obvilinServiceTarget,
			ushort? specialPort,

			BlipObvilinNetworkEnvironment blipObvilinNetworkEnvironment,
			BlipMessageHandler? blipMessageHandler = null,
			Action<string>? logger = null
		)
		{
			var latestSeenAndValidatedCertMutableCurrentValue = new MutableCurrentValue<X509Certificate2>(null);

			// Scoped to this one client, so each distinct thumbprint is sent to the directory
			// once. The answer is cached whether the certificate proved valid or not.
			var validatedThumbprints = new ConcurrentDictionary<string, DirectoryVerifyCertificateResponseModel>();

			var validatedPort = GetValidSpecialPort(specialPort);

			var connectURL = "wss://" + obvilinServiceTarget.AsURLHostnamePortion + ":" + validatedPort.ToString(CultureInfo.InvariantCulture) + "/connect";

			logger?.Invoke($"connect## to {connectURL}, prop specialport={specialPort} port={validatedPort}");

			var client = new BlipClient(connectURL, socket =>
			{
				socket.Options.RemoteCertificateValidationCallback = (o, certificate, chain, errors) =>
				{
					var cert2 = new X509Certificate2(certificate);
					var thumb = cert2.Thumbprint;

					logger?.Invoke("remove-cert-valid## to " + connectURL + ", thumb=" + thumb);
					// Under concurrent handshakes with the same thumbprint, GetOrAdd may call the
					// factory more than once, but only one result is stored.
					var isValid = validatedThumbprints.GetOrAdd(thumb, t =>
					{
						var directoryClient = new HttpClient();
						// Blocks on .Result because the validation callback must return its bool
						// synchronously.
						var response = directoryClient.GetAsync(blipObvilinNetworkEnvironment.DirectoryServer + "/directory/validate/cert/" + cert2.Thumbprint).Result;
						return MessagePackSerializer.Deserialize<DirectoryVerifyCertificateResponseModel>(response.Content.ReadAsByteArrayAsync().Result);
					}).NodeID.HasValue;

					logger?.Invoke($"remove-cert-valid## isValid? {isValid}");

					if (isValid)
					{
						latestSeenAndValidatedCertMutableCurrentValue.Update(cert2);
					}

					return isValid;
				};
			}, logger ?? (s => { }));
			
			// Only the read-only view is handed out. Later updates come from the validation
			// callback.
			var latestSeenAndValidatedCert = latestSeenAndValidatedCertMutableCurrentValue.CurrentValue;
			
			var transport = new BlipMessageHandlerBlipClientTransport(client);

			var clientSerialAuthHandler = BlipMessageHandling.HandleMessages(blipMessageHandler, transport);
			
			return
			(
				ConfiguredBlipClient: new ConfiguredBlipClient(client, latestSeenAndValidatedCert),
				Transport: transport,
				ClientSerialAuthHandler: clientSerialAuthHandler
			);
		}
	}
}
