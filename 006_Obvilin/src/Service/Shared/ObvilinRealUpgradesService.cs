/*
 * Calls the directory server's upgrade status endpoints over HTTP with MessagePack bodies: one
 * call claims a status ID and secret for a node, one posts new status contents under an ID, and
 * one fetches the stored contents. Each call creates a client from the factory and resolves its
 * endpoint from the network environment's DirectoryServer. It sends through
 * Reliable(...).TrySendWithRetries, whose response handler returns null for any status other than
 * the one expected. The logger is optional, and every log call is null-guarded.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using MessagePack;
using Microsoft.Extensions.Logging;
using NodaTime;
using NodaTime.Text;
using Obvilin.Backend.Client;

namespace Obvilin.Service.Shared
{
	internal class ObvilinRealUpgradesService : IObvilinUpgradesService
	{
		private IHttpClientFactory _clientFactory;

		private readonly IObvilinNetworkEnvironment _obvilinNetworkEnvironment;
		private readonly ILogger<IObvilinUpgradesService> _logger;

		public ObvilinRealUpgradesService(
			IHttpClientFactory clientFactory,
			IObvilinNetworkEnvironment obvilinNetworkEnvironment,
			ILogger<IObvilinUpgradesService> logger = null)
		{
			_clientFactory = clientFactory;
			_obvilinNetworkEnvironment = obvilinNetworkEnvironment;
			_logger = logger;
		}

		public async Task<(string, string)?> ClaimStatusIDAsync(Guid nodeID)
		{
			var client = _clientFactory.CreateClient();

			var model = new UpgradeStatusClaimIDRequestModel(nodeID);
			var msgPackContent = new ByteArrayContent(MessagePackSerializer.Serialize(model));
			msgPackContent.Headers.ContentType = new MediaTypeHeaderValue("application/x-msgpack");

			var endpoint = _obvilinNetworkEnvironment.DirectoryServer
				.PathToEndpoint("/upgrades/upgrade-status-info");

			_logger?.LogInformation("Get Status ID for NodeID {id}", nodeID);

			// The request factory builds a new HttpRequestMessage each time it is called, but all
			// of them share the single msgPackContent created above.
			var res = await client.Reliable(_logger).TrySendWithRetries(
				() => new HttpRequestMessage(HttpMethod.Post, endpoint)
				{
					Headers = { Accept = { new MediaTypeWithQualityHeaderValue("application/x-msgpack") } },
					Content = msgPackContent
				},
				async response =>
				{
					// Only 200 OK is deserialized; any other status yields null, which the check
					// below treats as failure.
					if (response.StatusCode != HttpStatusCode.OK)
					{
						return null;
					}
					_logger?.LogInformation("response {response}", response);

					var bytes = await response.Content.ReadAsByteArrayAsync();

					_logger?.LogInformation(
						"msgPack result length {length}", bytes.Length);

					var res_ = MessagePackSerializer
						.Deserialize<UpgradeStatusClaimIDResponseModel>(bytes);

					_logger?.LogInformation("res success = {res}", res_?.Success);

					return res_;
				});

			// A null result or Success false both produce a null tuple. Otherwise the tuple is
			// (StatusID, StoreSecret), the id and secret that UpdateStatusAsync takes.
			if (res == null || !res.Success)
			{
				return null;
			}

			return (res.StatusID, res.StoreSecret);
		}

		public async Task UpdateStatusAsync(string id, string secret, byte[] contents)
		{
			var client = _clientFactory.CreateClient();

			// The secret travels inside the MessagePack body, while the ID goes into the URL path.
			var model = new UpgradeStatusUpdateRequestModel(secret, contents);
			var msgPackContent = new ByteArrayContent(MessagePackSerializer.Serialize(model));
			msgPackContent.Headers.ContentType = new MediaTypeHeaderValue("application/x-msgpack");

			var endpoint = _obvilinNetworkEnvironment.DirectoryServer
				.PathToEndpoint("/upgrades/upgrade-status-info/" + id);

			_logger?.LogInformation("Update Status for Status ID {id}", id);

			var res = await client.Reliable(_logger).TrySendWithRetries(
				() => new HttpRequestMessage(HttpMethod.Post, endpoint)
				{
					Headers = { Accept = { new MediaTypeWithQualityHeaderValue("application/x-msgpack") } },
					Content = msgPackContent
				},
				async response =>
				{
					// Success here means 204 No Content, and no body is read.
					if (response.StatusCode != HttpStatusCode.NoContent)
					{
						return null;
					}
					_logger?.LogInformation("response {response}", response);
					return response;
				});

			// A result other than 204 is only logged, and the method returns normally either way.
			if (res?.StatusCode == HttpStatusCode.NoContent)
			{
				_logger?.LogInformation("successfully updated");
			}
			else
			{
				_logger?.LogInformation("apparently not successfully updated");
			}
		}

		public async Task<byte[]> GetStatusAsync(string id)
		{
			var client = _clientFactory.CreateClient();

			var endpoint = _obvilinNetworkEnvironment.DirectoryServer
				.PathToEndpoint("/upgrades/upgrade-status-info/" + id);

			var res = await client.Reliable(_logger).TrySendWithRetries(
				() => new HttpRequestMessage(HttpMethod.Get, endpoint),
				async response =>
				{
					if (response.StatusCode != HttpStatusCode.OK)
					{
						return null;
					}
					return response;
				});

			// Returns null when no 200 response came back; otherwise it returns the raw body
			// bytes, which are not deserialized here.
			return res == null ? null : await res.Content.ReadAsByteArrayAsync();
		}
	}
}
