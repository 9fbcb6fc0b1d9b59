/*
 * Builds POST requests with an Accept header taken from the string table, and turns HTTP responses
 * into outcomes: 403 gives Failure, any other status except 200 gives None, and a 200 body is read
 * as bytes and deserialized with MessagePack into Success.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using MessagePack;
using Microsoft.Extensions.Logging;

internal sealed partial class MessagePackHttpClient : HttpClientBase, EnrollmentClient, IAccountServiceApi<ClientSession, CertificateKeyProvider>
{
  private static HttpRequestMessage CreateRequestMessage(Uri requestUri, HttpContent content)
  {
    return new HttpRequestMessage(HttpMethod.Post, requestUri)
    {
      Headers = { Accept = { new MediaTypeWithQualityHeaderValue(StringTable.GetPropertyName(-1584534728)) } },
      Content = content
    };
  }

  private async Task<Outcome<TResponse>> ParseResponseAsync<TResponse>(HttpResponseMessage response) where TResponse : MessageBase2
  {
    // Forbidden is tested first so it gets Failure rather than the None that every other non-OK
    // status gets.
    if (response.StatusCode == HttpStatusCode.Forbidden)
    {
      return Outcome<TResponse>.Failure();
    }
    if (response.StatusCode != HttpStatusCode.OK)
    {
      return Outcome<TResponse>.None();
    }
    Logger.LogTrace(StringTable.GetPropertyName(-1584608000), response);
    byte[] bytes = await response.Content.ReadAsByteArrayAsync();
    Logger.LogTrace(StringTable.GetPropertyName(-1584608022), bytes.Length);
    // A deserialization error is not caught here and faults the returned task; a body that decodes
    // to null is still wrapped as Success, and the trace after it records whether that happened.
    TResponse result = MessagePackSerializer.Deserialize<TResponse>(bytes);
    Logger.LogTrace(StringTable.GetPropertyName(-1584610409), result != null);
    return Outcome<TResponse>.Success(result);
  }
}
