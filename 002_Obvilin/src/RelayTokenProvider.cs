/*
 * Supplies RelayClient with identity and tokens taken from a LicenseRefresher. Server, client and
 * encryption-key ids and the client certificate are read once in the constructor. Configuration,
 * public keys and session resets are fetched from the refresher on each call. GetRegistrationToken
 * sends a license-check request to the backend with retry and backoff, and hands back the relay
 * token through a TaskCompletionSource.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Obvilin.ClientCommon;
using Obvilin.Common.BackendTypes;

sealed class RelayTokenProvider : RelayClient.IClientContext
{
    private readonly LicenseRefresher refresher;
    private readonly Guid serverId;
    private readonly Guid encryptionKeyId;
    private readonly Guid clientId;
    private readonly X509Certificate2 clientCertificate;
    private RelayClient.IStatusSink statusSink;

    public RelayTokenProvider(LicenseRefresher refresher)
    {
        this.refresher = refresher;
        serverId = refresher.GetServerId();
        // Snapshot taken at construction, so later changes to the refresher's configuration do not
        // affect GetEncryptionKeyId.
        encryptionKeyId = refresher.GetConfiguration().GetEncryptionKeyId().Value;
        clientId = refresher.GetClientId();
        clientCertificate = refresher.GetClientCertificate();
        // The refresher itself serves as the status sink.
        SetStatusSink(refresher);
    }

    public Guid GetEncryptionKeyId()
    {
        return encryptionKeyId;
    }

    public Guid GetServerId()
    {
        return serverId;
    }

    public Guid GetClientId()
    {
        return clientId;
    }

    public X509Certificate2 GetClientCertificate()
    {
        return clientCertificate;
    }

    public string GetBaseUrl()
    {
        return "https://relay.example/";
    }

    public Task<string> GetRegistrationToken()
    {
        var completion = new TaskCompletionSource<string>();
        // The request data is built once and reused by every retry attempt. The backend URL, by
        // contrast, is read inside the lambda, so each attempt sees the current endpoint.
        var requestData = refresher.CreateClientRequest();
        var retryDelays = BackendClient.RetryPolicy.GetPollingRetryDelays();

        var request = BackendClient.RetryPolicy.RetryWithBackoff<RemoteStatusClientIssueRelayTokenResult_v1>(
            () =>
            {
                var url = refresher.GetConfiguration().GetBackendEndpoint().GetUrl();
                var json = new RemoteStatusClientIssueRelayTokenJson_v1();
                json.LicenseCheck = requestData.LicenseCheck;
                json.ClientProduct = requestData.ClientProduct;
                json.ClientVersion = requestData.ClientVersion;
                return BackendClient.RemoteStatusApi.IssueClientRelayToken(url, json, GetClientCertificate());
            },
            message => wLog2.Log(message, 4),
            retryDelays,
            null);

        // A fault passes on the inner exceptions rather than the AggregateException, and
        // cancellation maps to a cancelled task. On success, only RelayToken is kept from the
        // result.
        request.ContinueWith(task =>
        {
            if (task.IsFaulted)
            {
                completion.TrySetException(task.Exception.InnerExceptions);
                return;
            }
            if (task.IsCanceled)
            {
                completion.TrySetCanceled();
                return;
            }
            var result = task.Result;
            completion.TrySetResult(result.RelayToken);
        });

        return completion.Task;
    }

    public RelayClient.IStatusSink GetStatusSink() => statusSink;

    private void SetStatusSink(RelayClient.IStatusSink sink) => statusSink = sink;

    public Task<RSACryptoServiceProvider> GetPublicKeyAsync(Guid keyId)
    {
        return refresher.GetPublicKeyAsync(keyId);
    }

    public void ResetSession()
    {
        refresher.ResetSession();
    }
}
