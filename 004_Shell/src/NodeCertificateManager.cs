/*
 * Gives this node a certificate identity, publishes it to subscribers, and keeps it current. Start
 * runs InitializeAsync in the background. InitializeAsync either loads the stored identity from
 * AppDataStore or enrolls a new one with the directory authority. RenewIfExpiringAsync and
 * RefreshKnownCaCertificates then bring the certificates and the cached CA key data up to date,
 * and an 18-hour loop repeats the renewal check. Every identity that is published goes through the
 * shared identity value, and renewal persists each reissued identity before it is published.
 */
using MessagePack;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Obvilin.Service.Shared;
using Obvilin.Backend.Client;
using Obvilin.RelayCommunicationCommon;

internal sealed partial class NodeCertificateManager : IRunnable
{
    /// <summary>
    /// Used for every log line, including enrollment and renewal decisions.
    /// </summary>
    private readonly ILogger logger;
    /// <summary>
    /// Used for registering, renewing and fetching CA certificates.
    /// </summary>
    private readonly IObvilinDirectoryService<NodeIdentity, CertificateKeyProvider> authority;
    /// <summary>
    /// Store for the persisted identity and for the cached CA data and its fetch time.
    /// </summary>
    private readonly AppDataStore appData;
    /// <summary>
    /// Only read or set inside StartRenewalLoop, which its callers enter under renewalLoopLock, so
    /// at most one loop is started.
    /// </summary>
    private bool renewalLoopStarted;

    public NodeCertificateManager(ILogger logger, IObvilinDirectoryService<NodeIdentity, CertificateKeyProvider> authority, AppDataStore appData)
    {
        this.logger = logger;
        this.authority = authority;
        this.appData = appData;
    }

    public void Start()
    {
        // The returned task is discarded, so Start returns before initialization has loaded or
        // enrolled anything.
        _ = Task.Run(InitializeInBackground);
    }

    /// <summary>
    /// Starts as null; it holds no identity until initialization succeeds.
    /// </summary>
    private readonly MutableCurrentValue<NodeIdentity?> identity = new(null, null);

    private readonly object renewalLoopLock = new();

    /// <summary>
    /// Consumers observe this to see the identity change on enrollment or renewal; it stays null
    /// until then.
    /// </summary>
    public ICurrentValue<NodeIdentity?> Identities => identity.CurrentValue;

    private async Task InitializeInBackground()
    {
        await InitializeAsync();
    }

    private async Task SessionLoop()
    {
        while (true)
        {
            // The first check happens 18 hours after the loop starts, because InitializeAsync has
            // already checked once.
            await Task.Delay(TimeSpan.FromHours(18));
            await RenewCurrentIdentityAsync();
        }
    }

    /// <summary>
    /// Callers hold renewalLoopLock so the check and the set of the flag cannot interleave between
    /// two initializations.
    /// </summary>
    private void StartRenewalLoop()
    {
        if (renewalLoopStarted)
        {
            return;
        }

        renewalLoopStarted = true;
        _ = Task.Run(SessionLoop);
    }

    private NodeIdentity? GetKnownIdentity(AppDataStore appContext)
    {
        // Returns null when nothing has been persisted yet, which sends InitializeAsync down the
        // enrollment path.
        AppDataStore.NodeIdentityValuesWithID? identityValues = appContext.LoadNodeIdentity();
        if (identityValues is not null)
        {
            return GetFromKnownValues(identityValues);
        }
        else
        {
            return null;
        }
    }

    private NodeIdentity GetFromKnownValues(AppDataStore.NodeIdentityValuesWithID nodeIdentityValues)
    {
        var nodeID = nodeIdentityValues.NodeID;

        // The private key is stored as a MessagePack-serialized parameter pack, matching what
        // SaveKeyPairToNodeValues writes with ToPack(true).
        var keyBundle = MessagePackSerializer.Deserialize<RSAParametersPack>(nodeIdentityValues.PrivateKey);
        var rsa = RSA.Create(2048);
        rsa.FromPack(keyBundle);

        // Loaded as Exportable so SaveKeyPairToNodeValues can export it again as PFX after a
        // renewal.
        var nodeCert = new X509Certificate2(nodeIdentityValues.NodeCertificate,
                                               (string?)null,
                                               X509KeyStorageFlags.Exportable);
        CertificateTracker.Track(nodeCert);

        var intermediateCert = new X509Certificate2(nodeIdentityValues.IntermediateCertificate);
        CertificateTracker.Track(intermediateCert);

        var rootCert = new X509Certificate2(nodeIdentityValues.RootCertificate);
        CertificateTracker.Track(rootCert);

        // The order is intermediate then root; SaveKeyPairToNodeValues reads them back by index 0
        // and 1.
        var certificateChain = new List<X509Certificate2>() { intermediateCert, rootCert };

        var nodeIdentity = new NodeIdentity(nodeID, rsa, this);
        nodeIdentity.SetState(new CertificateKeyProvider(nodeCert, certificateChain));
        return nodeIdentity;
    }

    /// <summary>
    /// New identity: enroll, publish, persist, then refresh CA data, which may use the cache.
    /// Stored identity: force a CA fetch, then run the expiry check, which also publishes. If
    /// enrollment fails, nothing is published and no renewal loop starts.
    /// </summary>
    public async Task InitializeAsync()
    {
        var store = appData;
        var knownIdentity = GetKnownIdentity(store);
        if (knownIdentity is null)
        {
            var newIdentity = await Enroll();
            // Checking the state guards against an identity whose key provider was never set.
            if (newIdentity is not null && newIdentity.GetState() is not null)
            {
                identity.Update(newIdentity);
                SaveKeyPairToNodeValues(newIdentity, store);
                await RefreshKnownCaCertificates(newIdentity, store, false);

                lock (renewalLoopLock)
                {
                    StartRenewalLoop();
                }
            }
        }
        else
        {
            // The forced fetch means the cached CA data is refreshed on every startup with a
            // stored identity.
            await RefreshKnownCaCertificates(knownIdentity, store, true);
            await RenewIfExpiringAsync(knownIdentity, store, false);

            lock (renewalLoopLock)
            {
                StartRenewalLoop();
            }
        }
    }

    private async Task<NodeIdentity?> Enroll()
    {
        // Each enrollment creates a fresh node ID and a fresh 2048-bit key, so a failed attempt
        // leaves nothing reusable.
        var nodeID = Guid.NewGuid();
        logger.LogInformation("Enrolling node {NodeID} ", nodeID);

        var rsa = RSA.Create(2048);

        var newIdentity = new NodeIdentity(nodeID, rsa, this);

        logger.LogInformation(StringTable.Lookup(-274352634));

        var enrollmentResult = await authority.RegisterNodeIDAsync(newIdentity);
        if (enrollmentResult is not null)
        {
            logger.LogInformation("Enrollment result received. Gateway certificate's SHA-1 fingerprint is {Fingerprint}.",
                                  enrollmentResult.GetCertificate().Thumbprint);

            newIdentity.SetState(enrollmentResult);

            return newIdentity;
        }
        else
        {
            logger.LogInformation("No enrollment results received from gateway");
            // The key is disposed only on failure; on success it is owned by the returned
            // identity.
            rsa.Dispose();
            return null;
        }
    }

    public async Task RenewCurrentIdentityAsync()
    {
        // Does nothing until an identity has been published.
        if (identity.Value is { } currentIdentity && appData is { } store)
        {
            await RenewIfExpiringAsync(currentIdentity, store, false);
        }
    }

    /// <summary>
    /// Loads the CA keys into the identity's key provider. Unless forced, cached data younger than
    /// 10 days is used. For example, data fetched 4 days ago that the sieve accepts is applied
    /// without a network call. Otherwise the authority is queried, and the cache and its timestamp
    /// are updated only when the sieve yields keys. On a failed fetch, the provider's existing keys
    /// stay in place.
    /// </summary>
    private async Task RefreshKnownCaCertificates(NodeIdentity nodeIdentity, AppDataStore store, bool forceFetch)
    {
        var keyProvider = nodeIdentity.GetState();
        Guid? certificateGuid = keyProvider?.GetCertificateGuid();
        if (keyProvider is null || certificateGuid is null)
        {
            logger.LogWarning(StringTable.Lookup(-274352282));
            return;
        }

        var now = DateTime.UtcNow;

        if (!forceFetch)
        {
            var fetchedAfter = now - TimeSpan.FromDays(10);
            logger.LogInformation(StringTable.Lookup(-274353039), fetchedAfter);

            if (store.GetSettings().KnownCACertificatesDataFetched is { } fetched
                && fetched > fetchedAfter
                && store.GetSettings().KnownCACertificatesData is { } cachedData
                && CACertificateSieve.GetRSAAlternatives(cachedData, now, certificateGuid.Value) is { } cachedKeys)
            {
                logger.LogInformation(StringTable.Lookup(-274352932), cachedKeys.Summary);
                keyProvider.SetKeys(cachedKeys);
                return;
            }
        }
        else
        {
            logger.LogInformation(StringTable.Lookup(-274352900));
        }

        // Both failure branches of HandleNonNull map to null, so any unsuccessful response skips
        // the update below.
        var payload = (await authority.GetCACertificatesAsync()).HandleNonNull(x => x, () => null, () => null);
        if (payload is not null)
        {
            logger.LogInformation(StringTable.Lookup(-274352351), payload.DirectoryEnvironmentVariant);

            // The same timestamp is used for the sieve and for the cache's fetch time.
            var keys = CACertificateSieve.GetRSAAlternatives(payload, now, certificateGuid.Value);
            if (keys is not null)
            {
                logger.LogInformation(StringTable.Lookup(-274352310), keys.Summary);
                store.GetSettings().KnownCACertificatesDataFetched = now;
                store.GetSettings().KnownCACertificatesData = keys.SerializedRecreation;
                keyProvider.SetKeys(keys);
            }
        }
    }

    /// <summary>
    /// Persists the node ID, the serialized private key, and the node, intermediate and root
    /// certificates as PFX, together with the gateway ID. The gateway ID is read from an extension
    /// of the intermediate certificate, and if its value doesn't parse as a GUID, nothing is saved.
    /// </summary>
    private void SaveKeyPairToNodeValues(NodeIdentity newIdentity, AppDataStore store)
    {
        if (newIdentity.GetState() is not null)
        {
            var nodeID = newIdentity.NodeID;
            var identityPrivate = MessagePackSerializer.Serialize(newIdentity.Key.ToPack(true));
            var cert = newIdentity.GetState()!.GetCertificate().Export(X509ContentType.Pfx);
            var intermediateCert = newIdentity.GetState()!.GetCertificateChain()[0];
            var rootCert = newIdentity.GetState()!.GetCertificateChain()[1];
            var intermediateCertBytes = intermediateCert.Export(X509ContentType.Pfx);
            var rootCertBytes = rootCert.Export(X509ContentType.Pfx);
            var gatewayIDName = StringTable.Lookup(-274353098);

            if (Guid.TryParse(JsonHelper.Utf8ValueString(intermediateCert.Extensions[gatewayIDName]), out var gatewayID))
            {
                store.SaveNodeIdentity(new AppDataStore.NodeIdentityValuesWithID(nodeID, identityPrivate, cert, intermediateCertBytes, rootCertBytes, gatewayID));
            }
        }
    }

    public async Task RenewIfExpiringAsync(NodeIdentity nodeIdentity, AppDataStore store, bool forceRenew)
    {
        if (nodeIdentity.GetState() is null)
        {
            return;
        }

        await RefreshKnownCaCertificates(nodeIdentity, store, false);

        var renewPeriod = TimeSpan.FromDays(25);
        var randomDeviation = TimeSpan.FromDays(45);
        var random = new Random();
        // The window is 25 days plus a random 0 to 45 days. For example, with NextDouble 0.5 it is
        // 25 + 22.5 = 47.5 days, so any certificate expiring within 47.5 days counts as near
        // expiry.
        var renewalWindow = renewPeriod + TimeSpan.FromTicks((long)(randomDeviation.Ticks * random.NextDouble()));
        var withinRenewalThreshold = DateTime.UtcNow + renewalWindow;
        var requiresRenewal = false;

        var certificate = nodeIdentity.GetState()!.GetCertificate();
        logger.LogInformation(StringTable.Lookup(-274352509), withinRenewalThreshold, renewPeriod, renewPeriod + randomDeviation);

        // Chain certificates near the threshold trigger renewal only if they expire within this
        // period.
        var verifyingCertRenewUncertaintyPeriod = TimeSpan.FromDays(50);

        // The node certificate comes first, followed by the chain certificates numbered from 1 in
        // the order intermediate then root.
        var certificateChain = new[]
        {
            (certificate, name: "Node", isVerifyingCert: false)
        }.Concat(nodeIdentity.GetState()!.GetCertificateChain()
                 .Select((intermediateCert, index) => (certificate: intermediateCert, name: $"{StringTable.Lookup(-274353072)}{index + 1}", isVerifyingCert: true)));

        foreach (var (cert, name, isVerifyingCert) in certificateChain)
        {
            logger.LogInformation(StringTable.Lookup(-274353892), name, cert.NotAfter, withinRenewalThreshold);

            if (cert.NotAfter < withinRenewalThreshold)
            {
                if (isVerifyingCert)
                {
                    // Example: with a 47.5-day threshold, an intermediate expiring in 40 days
                    // gives 40 - 50 = -10 days, which is past, so renewal is required. One
                    // expiring in 60 days never passes the threshold check, so it is skipped.
                    var expiryMaxPermissible = cert.NotAfter - verifyingCertRenewUncertaintyPeriod;
                    if (expiryMaxPermissible < DateTime.UtcNow)
                    {
                        logger.LogInformation(StringTable.Lookup(-274353854), verifyingCertRenewUncertaintyPeriod, expiryMaxPermissible);
                        requiresRenewal = true;
                        // Only the chain path breaks out of the loop; a node certificate match
                        // still lets the chain certificates be checked and logged.
                        break;
                    }

                    logger.LogInformation(StringTable.Lookup(-274353716), verifyingCertRenewUncertaintyPeriod, expiryMaxPermissible);
                }
                else
                {
                    // No longer being anywhere near the edge of validity is a hard condition to meet.
                    logger.LogInformation(StringTable.Lookup(-274354037));
                    requiresRenewal = true;
                }
            }
        }

        // Forcing overrides the result of the expiry checks.
        if (forceRenew)
        {
            logger.LogInformation(StringTable.Lookup(-274354009));
            requiresRenewal = true;
        }

        if (requiresRenewal)
        {
            var renewedIdentity = await Reissue(nodeIdentity);
            if (renewedIdentity is not null)
            {
                logger.LogInformation(StringTable.Lookup(-274353946));
                SaveKeyPairToNodeValues(renewedIdentity, store);
                // Once the renewed identity has been saved, the CA data is refreshed against its
                // new certificate and it replaces the old one.
                nodeIdentity = renewedIdentity;
                await RefreshKnownCaCertificates(nodeIdentity, store, true);
            }
        }
        else
        {
            logger.LogInformation(StringTable.Lookup(-274353398));
        }

        // Publishes the old identity when renewal was not needed or failed, so the first run after
        // loading from disk always publishes one.
        identity.Update(nodeIdentity);
    }

    /// <summary>
    /// Asks the authority for new certificates. The result keeps the same node ID and key object,
    /// and only the key provider is replaced. Profile and signature are set only when a credential
    /// can be built from the old identity and the profile. Returns null when there is no result or
    /// no key provider.
    /// </summary>
    private async Task<NodeIdentity?> Reissue(NodeIdentity nodeIdentity)
    {
        logger.LogInformation(StringTable.Lookup(-274353325),
                              nodeIdentity.GetState()!.GetCertificate().Thumbprint,
                              nodeIdentity.GetState()!.GetCertificate().NotAfter);

        var result = await authority.RenewCertificatesAsync(nodeIdentity);
        if (result is { } reissued)
        {
            var (keyProvider, profile) = reissued;
            if (keyProvider is not null)
            {
                logger.LogInformation(StringTable.Lookup(-274353305), keyProvider.GetCertificate().Thumbprint);

                var renewedIdentity = new NodeIdentity(nodeIdentity.NodeID, nodeIdentity.Key, this);
                renewedIdentity.SetState(keyProvider);

                if (profile is not null)
                {
                    var credential = CreateCredential(nodeIdentity, profile);
                    if (credential is not null)
                    {
                        renewedIdentity.SetProfile(profile);
                        renewedIdentity.SetSignature(credential.Payload);
                    }
                }

                return renewedIdentity;
            }

            logger.LogInformation(StringTable.Lookup(-274353245));
        }

        return null;
    }

    /// <summary>
    /// Forces a CA certificate fetch for the published identity, and does nothing if none is
    /// published yet.
    /// </summary>
    public async Task RunAsync()
    {
        if (identity.Value is { } currentIdentity)
        {
            await RefreshKnownCaCertificates(currentIdentity, appData, true);
        }
    }
}
