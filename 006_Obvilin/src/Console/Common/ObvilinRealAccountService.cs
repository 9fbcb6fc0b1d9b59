/*
 * Calls the directory server's account endpoints for registration and email validation. Each
 * method serializes its request once with MessagePack and posts it to a path under the configured
 * directory server through the retrying client wrapper. It deserializes a MessagePack reply only
 * when the status is 200 OK; for any other status the response handler returns null.
 */
using Obvilin.Backend.Client;
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Obvilin.Service.Shared;

namespace Obvilin.Console.Common
{
	class ObvilinRealAccountService : IObvilinAccountService
	{
		private IHttpClientFactory _clientFactory;

		private readonly IObvilinNetworkEnvironment _obvilinNetworkEnvironment;

		private readonly ILogger _logger;

		public ObvilinRealAccountService(
			IHttpClientFactory clientFactory,
			IObvilinNetworkEnvironment obvilinNetworkEnvironment,
			ILogger logger
		)
		{
			_clientFactory = clientFactory;

			_obvilinNetworkEnvironment = obvilinNetworkEnvironment;

			_logger = logger;
		}

		public async Task<DirectoryAccountCreateResponseModel> RegisterAccount(DirectoryAccountCreateRequestModel request)
		{
			var httpClient = _clientFactory.CreateClient();

			// Serialized once before any retries, so every attempt carries the same bytes.
			var msgPackContent = new ByteArrayContent(MessagePack.MessagePackSerializer.Serialize(request));

			msgPackContent.Headers.ContentType = new MediaTypeHeaderValue("application/x-msgpack");

			var endpoint = _obvilinNetworkEnvironment.DirectoryServer.PathToEndpoint("/directory/account/create");

			return await httpClient
				.Reliable(_logger)
				.TrySendWithRetries(
					() => new HttpRequestMessage(HttpMethod.Post, endpoint) {
						Headers =
						{
							Accept = { new MediaTypeWithQualityHeaderValue("application/x-msgpack") }
						},
						Content = msgPackContent
					},
					async response => {
						// Any status other than 200, including other 2xx codes such as 201,
						// becomes null rather than an exception.
						if (response.StatusCode != HttpStatusCode.OK)
						{
							return null;
						}

						var resultBytes = await response.Content.ReadAsByteArrayAsync();

						// Deserialization throws if the body is not a valid MessagePack encoding
						// of the model.
						return MessagePack.MessagePackSerializer.Deserialize<DirectoryAccountCreateResponseModel>(resultBytes);
					}
				);
		}

		public async Task<DirectoryAccountValidateEmailResponseModel> ValidateAccountEmail(DirectoryAccountValidateEmailRequestModel request)
		{
			var httpClient = _clientFactory.CreateClient();

			var msgPackContent = new ByteArrayContent(MessagePack.MessagePackSerializer.Serialize(request));

			msgPackContent.Headers.ContentType = new MediaTypeHeaderValue("application/x-msgpack");

			var endpoint = _obvilinNetworkEnvironment.DirectoryServer.PathToEndpoint("/directory/account/validate");

			return await httpClient
				.Reliable(_logger)
				.TrySendWithRetries(
					() => new HttpRequestMessage(HttpMethod.Post, endpoint) {
						Headers =
						{
							Accept = { new MediaTypeWithQualityHeaderValue("application/x-msgpack") }
						},
						Content = msgPackContent
					},
					async response => {
						if (response.StatusCode != HttpStatusCode.OK)
						{
							return null;
						}

						var resultBytes = await response.Content.ReadAsByteArrayAsync();

						return MessagePack.MessagePackSerializer.Deserialize<DirectoryAccountValidateEmailResponseModel>(resultBytes);
					}
				);
		}
	}
}
