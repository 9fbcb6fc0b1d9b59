/*
 * Adapts a RemoteStatusHandler to the IContract interface used by the relay link. It copies the
 * account IDs, node ID and certificate from the handler when constructed and names the handler as
 * the message recipient. It forwards signature-key and stop requests back to the handler.
 * GetRelayTokenAsync is the only member that does its own work: it calls the backend with retries
 * and unwraps the response to the relay token string.
 */
using Microsoft.Win32;
using static Obvilin.BackendTypes.Requests;
using Obvilin.Client;
using Obvilin.ClientCommon;
using Obvilin.Common.BackendTypes;
using static Obvilin.RemoteStatus.Common.Communication.RelayLink;
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;

namespace Obvilin.Client.Core
{
    internal class RelayLinkClientAdapter : IContract
    {
        private readonly RemoteStatusHandler _remoteStatusHandler;
        private readonly Guid _remoteStatusAccountID;
        private readonly Guid _actualAccountID;
        private readonly Guid _nodeID;
        private readonly X509Certificate2 _certificate;

        public RelayLinkClientAdapter(RemoteStatusHandler remoteStatusHandler)
        {
            _remoteStatusHandler = remoteStatusHandler;
            _remoteStatusAccountID = remoteStatusHandler.KnownRemoteStatusAccountID;
            // These values are read once here, and the properties below return the stored copies,
            // so later changes on the handler don't show through this adapter.
            _actualAccountID = remoteStatusHandler.Universe.LastKnownLicenseNumber.Value;
            _nodeID = remoteStatusHandler.KnownNodeID;
            _certificate = remoteStatusHandler.RemoteStatusCertificate;
            MessageRecipient = remoteStatusHandler;
        }

        public Guid ActualAccountID
        {
            get { return _actualAccountID; }
        }
        public Guid RemoteStatusAccountID
        {
            get { return _remoteStatusAccountID; }
        }
        public Guid NodeID
        {
            get { return _nodeID; }
        }
        public X509Certificate2 Certificate
        {
            get { return _certificate; }
        }
        public string RelaySelectorServerEndpoint
        {
            get { return "https://relayselector.example/"; }
        }
        public Task<string> GetRelayTokenAsync()
        {
            var tcs = new TaskCompletionSource<string>();
            var baseModel = _remoteStatusHandler.GetBaseModel();
            // Each attempt sends the license check, client product and version from one base model
            // taken before retrying. Warnings from failed attempts go to the log, with pauses set
            // by InsistentBriefRetrialPauses.
            var task = BackendTypes.Requests.RetryLogic.WithRetrial(
                () => BackendTypes.Requests.RemoteStatus.ClientIssueRelayToken_v1Async(
                    _remoteStatusHandler.Universe.ServerCommunication.ServerEndpoint,
                    new RemoteStatusClientIssueRelayTokenJson_v1
                    {
                        LicenseCheck = baseModel.LicenseCheck,
                        ClientProduct = baseModel.ClientProduct,
                        ClientVersion = baseModel.ClientVersion,
                    },
                    Certificate),
                str => wLog2.Log(str, LOGSEVERITY.WARNING),
                BackendTypes.Requests.RetryLogic.InsistentBriefRetrialPauses,
                null);
            // The continuation maps the backend task onto tcs so callers receive just the token
            // string, with faults and cancellation passed through.
            task.ContinueWith(t =>
            {
                if (t.IsFaulted)
                {
                    // InnerExceptions is passed so callers see the original exceptions rather than
                    // an AggregateException wrapping them.
                    tcs.TrySetException(t.Exception.InnerExceptions);
                    return;
                }
                if (t.IsCanceled)
                {
                    tcs.TrySetCanceled();
                    return;
                }
                var response = t.Result;
                tcs.TrySetResult(response.RelayToken);
            });
            return tcs.Task;
        }

        public IRelayMessageRecipient MessageRecipient { get; private set; }

        public Task<RSACryptoServiceProvider> GetSignatureKeyAsync(Guid senderID)
        {
            return _remoteStatusHandler.GetSignatureKeyForAccessClientAsync(senderID);
        }

        public void AllowTimeForStop()
        {
            _remoteStatusHandler.AllowTimeForStop();
        }
    }
}
