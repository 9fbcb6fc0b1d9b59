using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Threading.Tasks;
using MessagePack;
using Microsoft.Extensions.Logging;

#region Solve HTTP request

internal sealed partial class RemoteStatusClient : ICommandGateway
{
    private readonly IHttpClientFactory _factory;

    private readonly ILogger<RemoteStatusClient> _logger;

    public RemoteStatusClient(IHttpClientFactory factory, ILogger<RemoteStatusClient> logger)
    {
        _factory = factory;

        _logger = logger;
    }

    private static readonly object Successful = new object();

    private static readonly object Syncing = new object();

    private static readonly object Unsuccessful = new object();

    #region Build requests, POST

    private static HttpRequestMessage BuildJsonRequest(string postUrl, ByteArrayContent postContent)
    {
        return new HttpRequestMessage(HttpMethod.Post, postUrl)
        {
            Headers = { Accept = { new MediaTypeWithQualityHeaderValue(StringTable.Lookup(-274381251)) } },
            Content = postContent
        };
    }

    private static HttpRequestMessage BuildBinaryRequest(string binaryUrl, ByteArrayContent binaryContent)
    {
        return new HttpRequestMessage(HttpMethod.Post, binaryUrl)
        {
            Headers = { Accept = { new MediaTypeWithQualityHeaderValue(StringTable.Lookup(-274381251)) } },
            Content = binaryContent
        };
    }

    #endregion

    #region Classify transport errors

    private static ReadValueHelper.ErrorClass ClassifyTransportError(Exception exception)
    {
        #region No Internet

        if (exception is HttpRequestException http && http.InnerException is SocketException socket)
        {
            if (socket.SocketErrorCode == SocketError.HostUnreachable || socket.SocketErrorCode == SocketError.HostNotFound)
            {
                return ReadValueHelper.ErrorClass.NotReachable;
            }
        }

        #endregion

        return ReadValueHelper.ErrorClass.None;
    }

    private static ReadValueHelper.ErrorClass ClassifyTransportErrorForObject(Exception exception)
    {
        #region No Internet

        if (exception is HttpRequestException http && http.InnerException is SocketException socket)
        {
            if (socket.SocketErrorCode == SocketError.HostUnreachable || socket.SocketErrorCode == SocketError.HostNotFound)
            {
                return ReadValueHelper.ErrorClass.NotReachable;
            }
        }

        #endregion

        return ReadValueHelper.ErrorClass.None;
    }

    #endregion

    #region Map responses

    private static async Task<ReadValueHelper.Outcome<FlaggedResult<SnapshotBundle>>?> MapResponseAsync(HttpResponseMessage? response, Exception? exception)
    {
        if (exception is not null)
        {
            #region No Internet

            if (exception is HttpRequestException http && http.InnerException is SocketException socket)
            {
                if (socket.SocketErrorCode == SocketError.HostUnreachable || socket.SocketErrorCode == SocketError.HostNotFound)
                {
                    return new ReadValueHelper.Outcome<FlaggedResult<SnapshotBundle>>(socket);
                }
            }

            #endregion

            return null;
        }

        if (response!.StatusCode == HttpStatusCode.Gone && response.Headers.Contains(StringTable.Lookup(-274381153)))
        {
            return new ReadValueHelper.Outcome<FlaggedResult<SnapshotBundle>>(new FlaggedResult<SnapshotBundle>(null, true));
        }

        if (response.StatusCode != HttpStatusCode.OK)
        {
            return new ReadValueHelper.Outcome<FlaggedResult<SnapshotBundle>>(new FlaggedResult<SnapshotBundle>(null, false));
        }

        try
        {
            var bytes = await response.Content.ReadAsByteArrayAsync();

            return new ReadValueHelper.Outcome<FlaggedResult<SnapshotBundle>>(new FlaggedResult<SnapshotBundle>(MessagePackSerializer.Deserialize<SnapshotBundle>(bytes), false));
        }
        catch
        {
            return new ReadValueHelper.Outcome<FlaggedResult<SnapshotBundle>>(new FlaggedResult<SnapshotBundle>(null, false));
        }
    }

    private static async Task<ReadValueHelper.Outcome<object>?> MapResponseToObjectAsync(HttpResponseMessage? response, Exception? exception)
    {
        if (exception is not null)
        {
            #region No Internet

            if (exception is HttpRequestException http && http.InnerException is SocketException socket)
            {
                if (socket.SocketErrorCode == SocketError.HostUnreachable || socket.SocketErrorCode == SocketError.HostNotFound)
                {
                    return new ReadValueHelper.Outcome<object>(socket);
                }
            }

            #endregion

            return null;
        }

        if (response!.StatusCode == HttpStatusCode.Gone && response.Headers.Contains(StringTable.Lookup(-274381153)))
        {
            return new ReadValueHelper.Outcome<object>(Syncing);
        }

        if (response.StatusCode != HttpStatusCode.OK)
        {
            return new ReadValueHelper.Outcome<object>(Unsuccessful);
        }

        return new ReadValueHelper.Outcome<object>(Successful);
    }

    #endregion

    private sealed record FlaggedResult<T>(T? Value, bool Success) where T : class;
}

#endregion
