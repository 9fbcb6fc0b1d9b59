using System;
using System.Net.Http;
using System.Threading.Tasks;
using MessagePack;
using Microsoft.Extensions.Logging;
using Obvilin.Backend.Client;

/// <summary>
/// The service's calls to the status backend (ICommandGateway): each POSTs its request, MessagePack
/// encoded, to a path on the address the caller passes, and reads the answer with the helpers of
/// RemoteStatusClient.cs. Null means no answer came (host not reachable, transport failure); else
/// the flags say whether the backend accepted the request (200), asked for a sync first (410 with
/// the sync header) or refused it (any other status), and a reply is the accepted answer decoded.
/// </summary>
internal sealed partial class RemoteStatusClient
{
    public async Task<(bool, bool, bool)?> ExecuteUpdateCheck(URLCombiner context, ChunkBundle request) => ToFlags(await PostAsync<object>(context, "/status/update-check", request));

    public async Task<(bool, bool, bool)?> ExecuteLicenseStatusQuery(URLCombiner context, LicenseStatusQuery request) => ToFlags(await PostAsync<object>(context, "/status/license", request));

    public async Task<(bool, bool)?> ExecuteSmtpCheck(URLCombiner context, ScopedRequest request) => ToFlags(await PostAsync<object>(context, "/status/smtp-check", request)) is { } flags ? (flags.Item1, flags.Item2) : null;

    public async Task<(bool, ShapeTypeRef, bool)?> ExecuteShapeQuery(URLCombiner context, ScanResult request) => ToReply(await PostAsync<ShapeTypeRef>(context, "/status/shape", request));

    public async Task<(bool, ListMessage, bool)?> ExecuteOeQuery(URLCombiner context, ItemSelection request) => ToReply(await PostAsync<ListMessage>(context, "/status/oe", request));

    public async Task<(bool, bool, bool)?> ExecuteBnhQuery(URLCombiner context, ShardEnvelope request) => ToFlags(await PostAsync<object>(context, "/status/bnh", request));

    public async Task<(bool, bool, bool)?> ExecuteBhxQuery(URLCombiner context, BhxQuery request) => ToFlags(await PostAsync<object>(context, "/status/bhx", request));

    public async Task<(bool, bool, bool)?> ExecuteBhxStatus(URLCombiner context, BhxQuery request) => ToFlags(await PostAsync<object>(context, "/status/bhx-status", request));

    public async Task<(bool, bool)?> ExecuteLcQuery(URLCombiner context, LcQuery request) => ToFlags(await PostAsync<object>(context, "/status/lc", request)) is { } flags ? (flags.Item1, flags.Item2) : null;

    public async Task<(bool, PagedResult2, bool)?> ExecuteCgvQuery(URLCombiner context, CgvQuery request) => ToReply(await PostAsync<PagedResult2>(context, "/status/cgv", request));

    public async Task<(bool, BatchResponse, bool)?> ExecuteUiQuery(URLCombiner context, PayloadEnvelope request) => ToReply(await PostAsync<BatchResponse>(context, "/status/ui", request));

    /// <summary>
    /// The snapshot call reads its answer with MapResponseAsync: (accepted, snapshot, sync asked, refused).
    /// </summary>
    public async Task<(bool, SnapshotBundle, bool, bool)?> ExecuteKzQuery(URLCombiner context, KzQuery request)
    {
        var (response, exception) = await SendAsync(context, "/status/kz", request);
        using (response)
        {
            var outcome = await MapResponseAsync(response, exception);
            if (outcome?.Value is not { } result)
            {
                LogNoAnswer(ClassifyTransportError(exception), outcome?.Error, "/status/kz", exception);
                return null;
            }
            return (result.Value != null, result.Value, result.Success, result.Value == null && !result.Success);
        }
    }

    public async Task<(bool, bool, bool)?> ExecuteAnaQuery(URLCombiner context, SyncPayload request) => ToFlags(await PostAsync<object>(context, "/status/ana", request));

    public async Task<(bool, ResultPage, bool)?> ExecuteAawQuery(URLCombiner context, PagedResult request) => ToReply(await PostAsync<ResultPage>(context, "/status/aaw", request));

    private static (bool, bool, bool)? ToFlags((object, object)? answer) => answer is { } a ? (a.Item1 == Successful, a.Item1 == Syncing, a.Item1 == Unsuccessful) : null;

    private static (bool, T, bool)? ToReply<T>((object, T)? answer) => answer is { } a ? (a.Item1 == Successful, a.Item2, a.Item1 == Syncing) : null;

    private async Task<(HttpResponseMessage, Exception)> SendAsync(URLCombiner url, string path, object request)
    {
        var content = new ByteArrayContent(MessagePackSerializer.Serialize(request.GetType(), request));
        try
        {
            return (await _factory.CreateClient().SendAsync(BuildBinaryRequest(url.PathToEndpoint(path), content)), null);
        }
        catch (Exception exception) when (exception is HttpRequestException || exception is TaskCanceledException)
        {
            return (null, exception);
        }
    }

    /// <summary>
    /// The answer's state (Successful, Syncing, Unsuccessful) and, when accepted, its reply decoded
    /// (flag-only calls ask for object and read no reply); an undecodable reply counts as refused.
    /// </summary>
    private async Task<(object, TReply)?> PostAsync<TReply>(URLCombiner url, string path, object request) where TReply : class
    {
        var (response, exception) = await SendAsync(url, path, request);
        using (response)
        {
            var outcome = await MapResponseToObjectAsync(response, exception);
            if (outcome?.Value is not { } state)
            {
                LogNoAnswer(ClassifyTransportErrorForObject(exception), outcome?.Error, path, exception);
                return null;
            }
            if (state != Successful || typeof(TReply) == typeof(object))
            {
                return (state, null);
            }
            try
            {
                return (state, MessagePackSerializer.Deserialize<TReply>(await response.Content.ReadAsByteArrayAsync()));
            }
            catch (MessagePackSerializationException)
            {
                return (Unsuccessful, null);
            }
        }
    }

    private void LogNoAnswer(ReadValueHelper.ErrorClass error, System.Net.Sockets.SocketException socket, string path, Exception exception)
    {
        if (error == ReadValueHelper.ErrorClass.NotReachable)
        {
            _logger.LogInformation("Status backend not reachable ({Error}): {Path}", socket?.SocketErrorCode, path);
        }
        else
        {
            _logger.LogWarning(exception, "No answer from the status backend: {Path}", path);
        }
    }
}
