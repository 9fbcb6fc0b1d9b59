using System;
using System.Security.Cryptography;
using System.Threading.Tasks;
using MessagePack;
using Microsoft.Extensions.Logging;
using Obvilin.Backend.Client;
using Obvilin.RelayCommunicationCommon;

internal sealed partial class LicenseChecker {
    /// <summary>
    /// Runs one check per queued signal (signals that piled up meanwhile count once) and then
    /// schedules the next one.
    /// </summary>
    private async Task RunLoopAsync() {
        while (await signalReader.WaitToReadAsync()) {
            while (signalReader.TryRead(out _)) {
            }
            await RunPeriodicCheckAsync();
            ScheduleNextCheck();
        }
    }

    /// <summary>
    /// A stored or received licence check: the reply must carry data signed by its key and issued
    /// for this node; anything else gives null.
    /// </summary>
    private (DirectoryCheckNodeLicenseReplyModel, DirectoryCheckNodeLicenseSignedDataReplyModel)? ParseLicense(byte[] licenseCheck, Guid? deviceId) {
        if (licenseCheck == null || !deviceId.HasValue) {
            return null;
        }
        try {
            DirectoryCheckNodeLicenseReplyModel reply = MessagePackSerializer.Deserialize<DirectoryCheckNodeLicenseReplyModel>(licenseCheck);
            using RSA key = RSA.Create();
            key.ImportSubjectPublicKeyInfo(reply.PublicKey, out _);
            (bool verified, DirectoryCheckNodeLicenseSignedDataReplyModel data) = reply.UnwrapAndVerifySignedData(key);
            if (!verified || data.NodeID != deviceId.Value) {
                return null;
            }
            return (reply, data);
        } catch (Exception exception) when (exception is MessagePackSerializationException || exception is CryptographicException) {
            logger.LogWarning(exception, nameof(ParseLicense));
            return null;
        }
    }

    /// <summary>
    /// Takes the licence flow on from the step the client state recorded, one step per run, until
    /// the licence is settled or a step makes no progress (it is tried again at the next check).
    /// </summary>
    private async Task ProcessResponseAsync(SessionHandle session, ClientStateDatabase response) {
        LicenseRequest request = new LicenseRequest();
        request.Owner = this;
        request.Session = session;
        request.Response = response;
        request.Verifier = new AccountFilter();
        request.Step = Enum.TryParse(response.GetSession().GetLicenseStep(), out LicenseStep step) ? step : LicenseStep.DependenciesMissing;
        while (!request.IsActivated) {
            int transitions = request.EventCount;
            await request.RunAsync();
            if (request.EventCount == transitions) {
                break;
            }
        }
    }
}
