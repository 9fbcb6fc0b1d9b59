using System.Net.Http;

/// <summary>
/// Hands the backend clients their HttpClient: one shared client for every name.
/// </summary>
internal sealed class JsonHttpTransport : IHttpClientFactory
{
    private static readonly HttpClient client = new HttpClient();

    public HttpClient CreateClient(string name) => client;
}
