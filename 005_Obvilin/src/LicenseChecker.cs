/*
 * Keeps a node's licence status current and publishes it through three observable values: the
 * licence report, the check schedule and the trial flag. The constructor locates three flag files,
 * subscribes to database, node-certificate and session changes, opens a bounded signal channel,
 * registers for power notifications and calls RunLoopAsync. CheckLicenseAsync first re-evaluates
 * the stored licence check and returns early while it is still fresh; otherwise it hands off to
 * HandleResponseAsync. LicenseRequest is a four-step state machine whose step and intermediate
 * values are persisted in the session store, and each RunAsync call advances it at most one step.
 * ScheduleNextCheck derives the next delay from the report's expiry and, when that delay elapses,
 * signals the channel through ScheduleCheck.
 */
using MessagePack;
using Obvilin.Backend.Client;
using Obvilin.RelayCommunicationCommon;
using Microsoft.Extensions.Logging;
using System;
using System.IO;
using System.Reactive;
using System.Reactive.Linq;
using System.Runtime.InteropServices;
using System.Threading.Channels;
using System.Threading.Tasks;

internal sealed partial class LicenseChecker {
    /// <summary>
    /// Used by LicenseRequest to generate activity tokens and to request and confirm licences.
    /// </summary>
    private EnrollmentClient enrollmentClient;

    private AccountStore accountStore;

    private readonly NodeCertificateService nodeCertificates;

    private readonly AppContext appContext;

    private readonly ILogger<LicenseChecker> logger;

    /// <summary>
    /// Latest licence report. It starts as Unknown, and ScheduleNextCheck reads it to choose the
    /// next delay.
    /// </summary>
    private ObservableValue<ReportSnapshot> licenseState;

    /// <summary>
    /// Stays null until the first evaluation or reset publishes a schedule.
    /// </summary>
    private ObservableValue<ScheduleState> scheduleState;

    /// <summary>
    /// When this file exists, CheckLicenseAsync skips the stored result and ShouldCheckLicense
    /// forces a disconnect. The file is then renamed with a suffix, so it acts only once.
    /// </summary>
    private AppConfig disconnectFlag;

    /// <summary>
    /// When this file exists, the check is forced and the server request is replaced by
    /// GetDefaultProbeAsync, which makes the request fall back to the stored licence.
    /// </summary>
    private AppConfig offlineFlag;

    /// <summary>
    /// When this file exists, it only forces a fresh check instead of trusting the stored result.
    /// </summary>
    private AppConfig recheckFlag;

    /// <summary>
    /// Reader side of the signal channel that ScheduleCheck writes a Unit into.
    /// </summary>
    private ChannelReader<Unit> signalReader;

    private ChannelWriter<Unit> signalWriter;

    private ObservableValue<bool> trialState;

    // Kept in a field so that the native callback is not collected.
    private NativeMethods.DeviceNotifyCallback powerCallback;

    /// <summary>
    /// Last pair of session id and paired user id seen by OnSessionChanged. Record equality decides
    /// whether a new check is needed.
    /// </summary>
    private ActivationKey currentKey;

    /// <summary>
    /// Counts consecutive two-second retries once the renewal point has passed. After four retries,
    /// ScheduleNextCheck backs off for six hours and resets it.
    /// </summary>
    private int retryCount;

    /// <summary>
    /// Number of full checks started. While it is zero, a stored trial result is never treated as
    /// up to date.
    /// </summary>
    private int checkCount;

    private readonly object checkLock = new object();

    /// <summary>
    /// Recipient type 2 tells PowerRegisterSuspendResumeNotification to deliver events through the
    /// callback structure rather than a window handle.
    /// </summary>
    private const uint DeviceNotifyCallbackRecipient = 2u;

    /// <summary>
    /// Windows power broadcast event codes as received in the callback's type argument. Only
    /// automatic resume triggers a reschedule.
    /// </summary>
    private const int PowerSuspend = 4;
    private const int PowerResumeSuspend = 7;
    private const int PowerStatusChange = 10;
    private const int PowerResumeAutomatic = 18;
    private const int PowerSettingChange = 32787;

    private static readonly TimeSpan MaxCheckInterval = TimeSpan.FromDays(1);
    /// <summary>
    /// The renewal margin is 8 minutes plus a random part of up to 33 minutes, so a check lands
    /// between 8 and 41 minutes before expiry.
    /// </summary>
    private static readonly TimeSpan MinRenewalMargin = TimeSpan.FromMinutes(8);
    private static readonly TimeSpan RenewalJitter = TimeSpan.FromMinutes(33);
    /// <summary>
    /// Delay used when the report has no end, instead of the one-day maximum.
    /// </summary>
    private static readonly TimeSpan IndefiniteCheckInterval = TimeSpan.FromHours(6);
    /// <summary>
    /// Retries come two seconds apart, up to four in a row, followed by one six-hour pause.
    /// </summary>
    private static readonly TimeSpan RetryInterval = TimeSpan.FromSeconds(2);
    private static readonly TimeSpan RetryBackoff = TimeSpan.FromHours(6);
    /// <summary>
    /// 1.8 hours is 108 minutes. A stored valid token with less time than this left is refreshed
    /// from the server.
    /// </summary>
    private static readonly TimeSpan RenewalThreshold = TimeSpan.FromHours(1.8);

    public LicenseChecker(
        EnrollmentClient enrollmentClient,
        AccountStore accountStore,
        NodeCertificateService nodeCertificates,
        AppContext appContext,
        ILogger<LicenseChecker> logger
    ) {
        this.enrollmentClient = enrollmentClient;
        this.accountStore = accountStore;
        this.nodeCertificates = nodeCertificates;
        this.appContext = appContext;
        this.logger = logger;

        // Only the existence of these three files is checked later. Their contents are never read
        // here.
        this.disconnectFlag = this.appContext.GetConfigDirectory().GetFile(StringTable.GetPropertyName(-1584536751));
        this.offlineFlag = this.appContext.GetConfigDirectory().GetFile(StringTable.GetPropertyName(-1584536778));
        this.recheckFlag = this.appContext.GetConfigDirectory().GetFile(StringTable.GetPropertyName(-1584536813));
        // The licence report starts as Unknown and the trial flag as false, so subscribers get a
        // value at once.
        this.licenseState = new ObservableValue<ReportSnapshot>(ReportSnapshot.Unknown(), null);
        this.scheduleState = new ObservableValue<ScheduleState>(null, null);
        this.trialState = new ObservableValue<bool>(false, null);

        ((IObservable<ClientStateDatabase>)this.accountStore.CurrentDatabase).AsObservable()
            .FirstAsync(database => database != null)
            .OfType<ClientStateDatabase>()
            .Subscribe(OnDatabaseAvailable);
        // The first non-null database binds the trial flag. Any node certificate change clears the
        // stored licence check and resets both states.
        this.nodeCertificates.GetChangeNotifications().Subscribe(OnNodeChanged);
        WatchSession();

        // The capacity of 32 bounds pending signals. Once the channel is full, WriteAsync waits
        // until the reader consumes one.
        Channel<Unit> channel = Channel.CreateBounded<Unit>(32);
        this.signalReader = channel.Reader;
        this.signalWriter = channel.Writer;

        RegisterPowerNotifications();
        RunLoopAsync();
    }

    public StateObservable<ReportSnapshot> GetLicenseState() {
        return licenseState.AsObservable();
    }

    public StateObservable<ScheduleState> Status {
        get {
            return scheduleState.AsObservable();
        }
    }

    public StateObservable<bool> GetTrialState() {
        return trialState.AsObservable();
    }

    /// <summary>
    /// Runs only on Windows. Elsewhere it just logs, and rescheduling depends on the timers and
    /// session events alone.
    /// </summary>
    private void RegisterPowerNotifications() {
        if (EnvironmentInfo.IsWindows()) {
            logger.LogInformation(StringTable.GetPropertyName(-1584536881));
            IntPtr registrationHandle = IntPtr.Zero;
            NativeMethods.DeviceNotifySubscribeParameters parameters = default(NativeMethods.DeviceNotifySubscribeParameters);
            // Every event is logged, but only automatic resume calls ScheduleNextCheck, so a wake
            // from sleep recomputes the delay. The callback always returns 0.
            powerCallback = new NativeMethods.DeviceNotifyCallback((IntPtr context, int type, IntPtr setting) => {
                logger.LogTrace(StringTable.GetPropertyName(-1584536275));
                switch (type) {
                case PowerStatusChange:
                    logger.LogTrace(StringTable.GetPropertyName(-1584536299));
                    break;
                case PowerResumeAutomatic:
                    logger.LogInformation(StringTable.GetPropertyName(-1584536377));
                    logger.LogInformation(StringTable.GetPropertyName(-1584536481));
                    ScheduleNextCheck();
                    break;
                case PowerResumeSuspend:
                    logger.LogTrace(StringTable.GetPropertyName(-1584536548));
                    break;
                case PowerSuspend:
                    logger.LogInformation(StringTable.GetPropertyName(-1584535715));
                    break;
                case PowerSettingChange:
                    logger.LogTrace(StringTable.GetPropertyName(-1584535803));
                    break;
                default:
                    logger.LogTrace(StringTable.GetPropertyName(-1584535844));
                    break;
                }
                return 0;
            });
            parameters.Callback = powerCallback;
            parameters.Context = IntPtr.Zero;
            IntPtr buffer = Marshal.AllocHGlobal(Marshal.SizeOf(parameters));
            Marshal.StructureToPtr(parameters, buffer, false);
            // A nonzero return means registration failed. The last Win32 error is logged and no
            // callback will arrive.
            if (NativeMethods.PowerRegisterSuspendResumeNotification(DeviceNotifyCallbackRecipient, ref parameters, ref registrationHandle) != 0u) {
                logger.LogInformation(StringTable.GetPropertyName(-1584537030) + Marshal.GetLastWin32Error().ToString());
                return;
            }
            logger.LogInformation(StringTable.GetPropertyName(-1584536074));
            return;
        }
        logger.LogInformation(StringTable.GetPropertyName(-1584536178));
    }

    /// <summary>
    /// CombineLatest emits only after both sources have a value, and then on every change of either
    /// one. Null databases are filtered out first.
    /// </summary>
    private void WatchSession() {
        ((IObservable<SessionHandle>)nodeCertificates.CurrentNodeConfig).AsObservable()
            .CombineLatest(
                ((IObservable<ClientStateDatabase>)accountStore.CurrentDatabase).AsObservable().Where(database => database != null),
                (session, database) => (session, database)
            )
            .Subscribe(OnSessionChanged);
    }

    /// <summary>
    /// The channel write runs on the thread pool, so callers such as the power callback or a timer
    /// continuation never block on a full channel.
    /// </summary>
    public void ScheduleCheck() {
        Task.Run(WriteSignalAsync);
    }

    /// <summary>
    /// Example: the expiry is 3 hours away and the margin comes out at 20 minutes, giving a delay
    /// of 2 h 40 min. If the expiry is more than a day beyond the margin, the delay is one day. A
    /// report that is neither indefinite nor has an expiry also keeps the one-day default, and
    /// retryCount is left unchanged.
    /// </summary>
    private void ScheduleNextCheck() {
        ReportSnapshot snapshot = licenseState.Value();
        TimeSpan delay = MaxCheckInterval;
        if (snapshot.IsIndefinite()) {
            delay = IndefiniteCheckInterval;
            retryCount = 0;
        } else {
            DateTime now = DateTime.UtcNow;
            DateTime? expiry = snapshot.GetExpiry();
            if (expiry.HasValue) {
                Random random = new Random();
                TimeSpan margin = MinRenewalMargin + TimeSpan.FromMilliseconds(random.NextDouble() * RenewalJitter.TotalMilliseconds);
                DateTime checkAt = expiry.Value - margin;
                if (checkAt > now) {
                    if (checkAt > now + MaxCheckInterval) {
                        delay = MaxCheckInterval;
                        retryCount = 0;
                    } else {
                        delay = checkAt - now;
                        retryCount = 0;
                    }
                } else if (retryCount < 4) {
                    delay = RetryInterval;
                    retryCount++;
                } else {
                    delay = RetryBackoff;
                    retryCount = 0;
                }
            }
        }
        // Each call starts its own timer, which later signals the channel through OnDelayElapsed.
        Task.Delay(delay).ContinueWith(OnDelayElapsed);
    }

    /// <summary>
    /// Catches and logs any failure so that a faulted check does not surface as an unobserved task
    /// exception.
    /// </summary>
    private async Task RunPeriodicCheckAsync() {
        try {
            await CheckLicenseAsync();
        } catch (Exception exception) {
            logger.LogError(exception, StringTable.GetPropertyName(-1584536668));
        }
    }

    /// <summary>
    /// Waits for the first non-null database, erases the stored licence check, and publishes a
    /// schedule with no next check together with an Unknown report.
    /// </summary>
    private async Task ClearLicenseAsync() {
        ClientStateDatabase database = await ((IObservable<ClientStateDatabase>)accountStore.CurrentDatabase).AsObservable()
            .FirstAsync(value => value != null);
        database.SaveLicenseCheck(null);
        scheduleState.Update(new ScheduleState(false, false, DateTime.UtcNow, null));
        licenseState.Update(ReportSnapshot.Unknown());
    }

    /// <summary>
    /// Does nothing without a current session. Any of the three flag files skips the stored result
    /// and goes straight to a full check.
    /// </summary>
    public async Task CheckLicenseAsync() {
        SessionHandle session = nodeCertificates.CurrentNodeConfig.Value();
        logger.LogInformation(StringTable.GetPropertyName(-1584537423), session);
        if (session == null) {
            return;
        }
        bool forced = false;
        if (disconnectFlag.Exists() || offlineFlag.Exists() || recheckFlag.Exists()) {
            forced = true;
        }
        ClientStateDatabase database = await ((IObservable<ClientStateDatabase>)accountStore.CurrentDatabase).AsObservable()
            .FirstAsync(value => value != null);
        if (!forced) {
            // The stored check is parsed against this device's node id. If parsing fails, the code
            // falls through to a full check.
            byte[] licenseCheck = database.LoadLicenseCheck();
            Guid? deviceId = database.LoadNodeIdentity()?.GetNodeId();
            (DirectoryCheckNodeLicenseReplyModel, DirectoryCheckNodeLicenseSignedDataReplyModel)? parsed = ParseLicense(licenseCheck, deviceId);
            if (parsed.HasValue) {
                DirectoryCheckNodeLicenseReplyModel summary = parsed.Value.Item1;
                DirectoryCheckNodeLicenseSignedDataReplyModel certificate = parsed.Value.Item2;
                var evaluated = EvaluateLicense(summary, session, certificate);
                ReportSnapshot snapshot = evaluated.Item1;
                ScheduleState schedule = evaluated.Item2;
                scheduleState.Update(schedule);
                logger.LogInformation(StringTable.GetPropertyName(-1584537500), ObjectDumper.DumpToString(schedule), ObjectDumper.DumpToString(snapshot));
                // Only a valid snapshot is published. An invalid one is not published, and a full
                // server check follows.
                if (snapshot != null && snapshot.IsValid()) {
                    licenseState.Update(snapshot);
                    bool upToDate = true;
                    DateTime now = DateTime.UtcNow;
                    // A stored trial result counts as stale on the first check since start, or
                    // when it was scheduled more than 12 hours ago. For example, a result
                    // scheduled 13 hours ago triggers a full check.
                    if (snapshot.GetState() == LicenseState.Trial) {
                        TimeSpan maxAge = TimeSpan.FromHours(12);
                        if (checkCount == 0 || schedule.GetScheduledAt() < now - maxAge) {
                            upToDate = false;
                        }
                    } else if (snapshot.GetState() == LicenseState.ValidLicenseToken) {
                        DateTime? expiry = snapshot.GetExpiry();
                        if (expiry.HasValue) {
                            if (expiry.Value - now <= RenewalThreshold) {
                                upToDate = false;
                            }
                        } else {
                            upToDate = false;
                        }
                    }
                    if (upToDate) {
                        return;
                    }
                }
            }
        }
        // The count is raised under the lock before the full check, so later trial checks can
        // trust stored results.
        lock (checkLock) {
            checkCount++;
        }
        await HandleResponseAsync(session, database);
    }

    /// <summary>
    /// Returns the report, the schedule and, when the certificate belongs to this session, the
    /// activity token with its reply id. The certificate must not be null, because both branches
    /// read it.
    /// </summary>
    private (ReportSnapshot, ScheduleState, (byte[], Guid)?) EvaluateLicense(DirectoryCheckNodeLicenseReplyModel summary, SessionHandle session, DirectoryCheckNodeLicenseSignedDataReplyModel certificate) {
        // A null summary or a node id that differs from the session's id yields Unknown and no
        // activation pair.
        if (summary == null || session.GetSession().GetId() != certificate.NodeID) {
            return (ReportSnapshot.Unknown(), new ScheduleState(false, false, certificate.CheckedTimestamp, null), null);
        }
        switch (certificate.Kind) {
        // A valid licence runs until the next check the server asks for.
        case DirectoryCheckNodeLicenseKind.LicenseValid:
            return (
                ReportSnapshot.Licensed(certificate.NextCheckByTimestamp),
                new ScheduleState(true, false, certificate.CheckedTimestamp, certificate.NextCheckByTimestamp),
                (certificate.ActivityToken, certificate.ReplyID)
            );
        // A trial reports its own expiry and marks the schedule as trial, with no server-requested
        // next check.
        case DirectoryCheckNodeLicenseKind.CurrentTrial:
            return (
                ReportSnapshot.Trial(certificate.TrialExpiry),
                new ScheduleState(false, true, certificate.CheckedTimestamp, null),
                (certificate.ActivityToken, certificate.ReplyID)
            );
        // Any other kind counts as unlicensed but still carries the activation pair.
        default:
            return (
                ReportSnapshot.Unlicensed(),
                new ScheduleState(false, false, certificate.CheckedTimestamp, null),
                (certificate.ActivityToken, certificate.ReplyID)
            );
        }
    }

    public async Task HandleResponseAsync(SessionHandle session, ClientStateDatabase response) {
        await ProcessResponseAsync(session, response);
    }

    /// <summary>
    /// Unlike ClearLicenseAsync, this reports Unlicensed rather than Unknown and leaves the stored
    /// licence check in place.
    /// </summary>
    public void ResetLicenseState() {
        logger.LogWarning(StringTable.GetPropertyName(-1584535884));
        scheduleState.Update(new ScheduleState(false, false, DateTime.UtcNow, null));
        licenseState.Update(ReportSnapshot.Unlicensed());
    }

    /// <summary>
    /// Links the session's persisted trial flag to trialState so both stay in step.
    /// </summary>
    private void OnDatabaseAvailable(ClientStateDatabase database) {
        UpdateForwarding.Bind(database.GetSession().TrialFlag, trialState, null);
    }

    /// <summary>
    /// Runs without being awaited, so any failure inside ClearLicenseAsync is not seen here.
    /// </summary>
    private void OnNodeChanged(Unit unit) {
        ClearLicenseAsync();
    }

    /// <summary>
    /// A missing database is ignored, a missing session only forgets the current key, and a session
    /// without a paired user id changes nothing.
    /// </summary>
    private void OnSessionChanged((SessionHandle, ClientStateDatabase) value) {
        if (value.Item2 == null) {
            return;
        }
        if (value.Item1 == null) {
            ActivationKey previous = currentKey;
            if (previous != null) {
                currentKey = null;
                logger.LogInformation(StringTable.GetPropertyName(-1584535946), previous.ToString());
            }
            return;
        }
        Guid? userId = value.Item1.GetSession().GetPairedId();
        if (userId.HasValue) {
            ActivationKey key = new ActivationKey(value.Item1.GetSessionId(), userId.Value);
            // Only a new session and user pair starts a check. An unchanged pair is just logged.
            if (key != currentKey) {
                logger.LogInformation(StringTable.GetPropertyName(-1584539198), currentKey?.ToString(), key.ToString());
                currentKey = key;
                ScheduleCheck();
                return;
            }
            logger.LogInformation(StringTable.GetPropertyName(-1584539237), currentKey.ToString(), key.ToString());
        }
    }

    private async Task WriteSignalAsync() {
        await signalWriter.WriteAsync(Unit.Default);
    }

    private void OnDelayElapsed(Task task) {
        ScheduleCheck();
    }

    /// <summary>
    /// Probe used in offline mode: not licensed, no summary, no disconnect, and the fourth element
    /// set so the request falls back to the stored licence.
    /// </summary>
    internal static async Task<(bool, DirectoryCheckNodeLicenseReplyModel, bool, bool)?> GetDefaultProbeAsync() {
        return (false, null, false, true);
    }

    /// <summary>
    /// Built from the session id and the paired user id. Record value equality makes the comparison
    /// in OnSessionChanged compare contents.
    /// </summary>
    private sealed record ActivationKey(Guid LicenseId, Guid DeviceId);

    /// <summary>
    /// State for one licence run. Response is the client database holding persisted values, Owner
    /// gives access to the checker's clients and states, and Verifier is passed through to the
    /// licence request.
    /// </summary>
    private sealed class LicenseRequest {
        public LicenseStep Step;

        public ClientStateDatabase Response;

        public int EventCount;

        public LicenseChecker Owner;

        public SessionHandle Session;

        /// <summary>
        /// Set when a run reaches an outcome: a cached fallback, a disconnect or a confirmation.
        /// </summary>
        public bool IsActivated;

        public AccountFilter Verifier;

        /// <summary>
        /// The step name is written to the session store on every change, so the machine resumes at
        /// the same step later.
        /// </summary>
        internal void ChangeStep(LicenseStep step) {
            LicenseStep previous = Step;
            Step = step;
            Response.GetSession().SetLicenseStep(step.ToString());
            EventCount++;
            Owner.logger.LogInformation(StringTable.GetPropertyName(-1584537353), step, EventCount, previous);
        }

        /// <summary>
        /// Each call handles only the current step and returns, so advancing the run takes repeated
        /// calls.
        /// </summary>
        internal async Task RunAsync() {
            // Clears the nonce, the secret and the pending licence values. It advances only when
            // the session already has a key, and otherwise stays here.
            if (Step == LicenseStep.DependenciesMissing) {
                Response.GetSession().SetActivityNonce(null);
                Response.GetSession().SetActivitySecret(null);
                Response.GetSession().SetPendingLicense(null);
                Response.GetSession().SetPendingTokenId(null);
                if (Session.GetSession().GetSessionKey() != null) {
                    ChangeStep(LicenseStep.ShouldGenerateAndReportActivityTokenNonce);
                }
                return;
            }

            // A null result changes nothing, so the step is retried. Success and the cached
            // fallback can both apply from one result.
            if (Step == LicenseStep.ShouldGenerateAndReportActivityTokenNonce) {
                (bool, SecretRef, byte[], bool)? generated = await Owner.enrollmentClient.GenerateActivityTokenAsync(Session.GetSession());
                if (generated.HasValue) {
                    bool succeeded = generated.Value.Item1;
                    SecretRef secret = generated.Value.Item2;
                    byte[] nonce = generated.Value.Item3;
                    bool useCached = generated.Value.Item4;
                    if (succeeded) {
                        Response.GetSession().SetActivityNonce(nonce);
                        Response.GetSession().SetActivitySecret(secret.Bytes);
                        ChangeStep(LicenseStep.ShouldCheckLicense);
                    }
                    if (useCached) {
                        ApplyLicense();
                        IsActivated = true;
                    }
                }
                return;
            }

            if (Step == LicenseStep.ShouldCheckLicense) {
                byte[] nonce = Response.GetSession().GetActivityNonce();
                // The nonce and the secret must both be exactly 8 bytes, and the secret is read
                // only when the nonce is. Anything else clears both and restarts the run.
                byte[] secret = nonce != null && nonce.Length == 8 ? Response.GetSession().GetActivitySecret() : null;
                if (secret == null || secret.Length != 8) {
                    Response.GetSession().SetActivityNonce(null);
                    Response.GetSession().SetActivitySecret(null);
                    ChangeStep(LicenseStep.DependenciesMissing);
                    return;
                }

                (bool, DirectoryCheckNodeLicenseReplyModel, bool, bool)? result = await (Owner.offlineFlag.Exists()
                    ? GetDefaultProbeAsync()
                    : Owner.enrollmentClient.RequestLicenseAsync(Session.GetSession(), secret, nonce, Verifier));
                // A null result leaves the step unchanged for a later retry.
                if (!result.HasValue) {
                    return;
                }
                bool licensed = result.Value.Item1;
                DirectoryCheckNodeLicenseReplyModel summary = result.Value.Item2;
                bool disconnect = result.Value.Item3;
                // The cached fallback takes precedence over both the disconnect and the licensed
                // result.
                if (result.Value.Item4) {
                    ApplyLicense();
                    IsActivated = true;
                    return;
                }
                // Any existing handled file is deleted first, because File.Move throws when the
                // destination already exists.
                if (Owner.disconnectFlag.Exists()) {
                    disconnect = true;
                    AppConfig handledFlag = ConfigPaths.AppendSuffix(Owner.disconnectFlag, StringTable.GetPropertyName(-1584537244));
                    if (handledFlag.Exists()) {
                        File.Delete(handledFlag.GetPath());
                    }
                    File.Move(Owner.disconnectFlag.GetPath(), handledFlag.GetPath());
                }
                if (disconnect) {
                    IsActivated = true;
                    await Owner.nodeCertificates.DisconnectAsync();
                    return;
                }
                // The summary is serialized and parsed again exactly as a stored check would be.
                // The activation pair becomes the pending licence, and its token becomes the
                // session key before the step moves on to confirmation. If parsing fails or the
                // node does not match, the step stays.
                if (licensed) {
                    byte[] licenseCheck = MessagePackSerializer.Serialize(summary);
                    Guid? deviceId = Response.LoadNodeIdentity()?.GetNodeId();
                    (DirectoryCheckNodeLicenseReplyModel, DirectoryCheckNodeLicenseSignedDataReplyModel)? parsed = Owner.ParseLicense(licenseCheck, deviceId);
                    if (parsed.HasValue) {
                        DirectoryCheckNodeLicenseSignedDataReplyModel certificate = parsed.Value.Item2;
                        (byte[], Guid)? activation = Owner.EvaluateLicense(summary, Session, certificate).Item3;
                        if (activation.HasValue) {
                            Response.GetSession().SetPendingLicense(licenseCheck);
                            Response.GetSession().SetPendingTokenId(activation.Value.Item2.ToString());
                            Session.GetSession().SetSessionKey(activation.Value.Item1);
                            Owner.nodeCertificates.RefreshNodeState();
                            ChangeStep(LicenseStep.ShouldConfirmLicenseCheck);
                        }
                    }
                }
                return;
            }

            // A missing or unparseable token id, or a missing pending licence, sends the run back
            // to the start.
            if (Step == LicenseStep.ShouldConfirmLicenseCheck) {
                string tokenIdText = Response.GetSession().GetPendingTokenId();
                if (tokenIdText == null || !Guid.TryParse(tokenIdText, out Guid tokenId)) {
                    ChangeStep(LicenseStep.DependenciesMissing);
                    return;
                }
                byte[] pendingLicense = Response.GetSession().GetPendingLicense();
                if (pendingLicense == null) {
                    ChangeStep(LicenseStep.DependenciesMissing);
                    return;
                }

                (bool, bool?, bool)? confirmation = await Owner.enrollmentClient.ConfirmLicenseAsync(Session.GetSession(), tokenId);
                if (!confirmation.HasValue) {
                    return;
                }
                bool confirmed = confirmation.Value.Item1;
                bool? accepted = confirmation.Value.Item2;
                if (confirmation.Value.Item3) {
                    ApplyLicense();
                    IsActivated = true;
                    return;
                }
                // An unconfirmed reply keeps this step, so the confirmation is retried on a later
                // call.
                if (!confirmed) {
                    return;
                }
                IsActivated = true;
                // Any answer, true or false, commits the pending licence: it is stored, the trial
                // flag is cleared, and the result is re-evaluated. The report is published only if
                // the snapshot is usable, and the step itself stays unchanged.
                if (accepted.HasValue) {
                    DirectoryCheckNodeLicenseReplyModel summary = MessagePackSerializer.Deserialize<DirectoryCheckNodeLicenseReplyModel>(pendingLicense);
                    Response.SaveLicenseCheck(pendingLicense);
                    Response.GetSession().SetTrialFlag(false);
                    Owner.trialState.Update(false);
                    Guid? deviceId = Response.LoadNodeIdentity()?.GetNodeId();
                    (DirectoryCheckNodeLicenseReplyModel, DirectoryCheckNodeLicenseSignedDataReplyModel)? parsed = Owner.ParseLicense(pendingLicense, deviceId);
                    if (!parsed.HasValue) {
                        return;
                    }
                    DirectoryCheckNodeLicenseSignedDataReplyModel certificate = parsed.Value.Item2;
                    var evaluated = Owner.EvaluateLicense(summary, Session, certificate);
                    ReportSnapshot snapshot = evaluated.Item1;
                    ScheduleState schedule = evaluated.Item2;
                    (byte[], Guid)? activation = evaluated.Item3;
                    if (activation.HasValue) {
                        Response.GetSession().SetPendingLicense(pendingLicense);
                        Response.GetSession().SetPendingTokenId(activation.Value.Item2.ToString());
                        Session.GetSession().SetSessionKey(activation.Value.Item1);
                        Owner.nodeCertificates.RefreshNodeState();
                    }
                    Owner.scheduleState.Update(schedule);
                    Owner.logger.LogInformation(StringTable.GetPropertyName(-1584537224), ObjectDumper.DumpToString(schedule), ObjectDumper.DumpToString(snapshot));
                    if (snapshot.IsUsable()) {
                        Owner.licenseState.Update(snapshot);
                    }
                    return;
                }
                // A confirmation without an answer resets the schedule and reports Unknown.
                Owner.logger.LogInformation(StringTable.GetPropertyName(-1584537344));
                Owner.scheduleState.Update(new ScheduleState(false, false, DateTime.UtcNow, null));
                Owner.licenseState.Update(ReportSnapshot.Unknown());
            }
        }

        /// <summary>
        /// With a parseable stored check, it sets the trial flag and reports Cached until the
        /// certificate's offline limit. An unparseable check reports Unknown, and with no stored
        /// check nothing changes.
        /// </summary>
        internal void ApplyLicense() {
            byte[] licenseCheck = Response.LoadLicenseCheck();
            bool trial = Response.GetSession().GetTrialFlag();
            if (licenseCheck != null) {
                Guid? deviceId = Response.LoadNodeIdentity()?.GetNodeId();
                (DirectoryCheckNodeLicenseReplyModel, DirectoryCheckNodeLicenseSignedDataReplyModel)? parsed = Owner.ParseLicense(licenseCheck, deviceId);
                DirectoryCheckNodeLicenseSignedDataReplyModel certificate = parsed.HasValue ? parsed.Value.Item2 : null;
                if (certificate != null) {
                    if (!trial) {
                        Response.GetSession().SetTrialFlag(true);
                        Owner.trialState.Update(true);
                        Owner.licenseState.Update(ReportSnapshot.Cached(certificate.AllowOfflineUntilTimestamp));
                    }
                    Owner.licenseState.Update(ReportSnapshot.Cached(certificate.AllowOfflineUntilTimestamp));
                    return;
                }
                Owner.licenseState.Update(ReportSnapshot.Unknown());
            }
        }
    }

    /// <summary>
    /// Declared in run order. The names are persisted through ToString, so renaming a member
    /// changes the stored values.
    /// </summary>
    private enum LicenseStep {
        DependenciesMissing,
        ShouldGenerateAndReportActivityTokenNonce,
        ShouldCheckLicense,
        ShouldConfirmLicenseCheck
    }
}
