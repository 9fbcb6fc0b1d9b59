/// <summary>
///     Holds a set of configuration values of the service.
/// </summary>
internal sealed class UptimeService : ConfigurationBase
{
    /// <summary>
    /// Kept from construction so that later members of this class can reach certificate data
    /// without another lookup.
    /// </summary>
    private NodeCertificateService _certificateService;

    /// <summary>
    /// Each setting field below holds the property object rather than a raw value. The getters hand
    /// out that object, so callers read and change the setting through it.
    /// </summary>
    private LongValueProperty _primaryStore;

    private BoolValueProperty _secondaryStore;

    private StringValueProperty _writeQueue;

    private StringValueProperty _readQueue;

    /// <summary>
    /// The only collection-valued setting; it holds ConfigurationState entries.
    /// </summary>
    private CheckpointList<ConfigurationState> _checkpoints;

    /// <summary>
    /// Unlike the other fields, this is a deferred long rather than a value property.
    /// </summary>
    private DeferredValue<long> _tickCounter;

    private EnumValueProperty<LogEvent> _eventLog;

    private StringValueProperty _retryPolicy;

    private StringValueProperty _timeoutPolicy;

    private StringValueProperty _backoffPolicy;

    private StringValueProperty _healthCheck;

    private StringValueProperty _metricsSink;

    private EnumValueProperty<AlertEvent> _alertLog;

    private StringValueProperty _notifier;

    private StringValueProperty _schedulerHook;

    private StringValueProperty _shutdownHook;

    private StringValueProperty _startupHook;

    private StringValueProperty _flushHook;

    private StringValueProperty _reconnectHook;

    private StringValueProperty _errorHook;

    private BoolValueProperty _clockSource;

    private BoolValueProperty _labelSource;

    /// <summary>
    ///     Initializes a new instance of the <see cref="UptimeService" /> class.
    /// </summary>
    /// <param name="certificateService">The certificate service.</param>
    public UptimeService(NodeCertificateService certificateService) : base(Namespace)
    {
        // Stored as passed; the constructor does not check it for null.
        _certificateService = certificateService;
    }

    /// <summary>Gets the name passed to the base configuration.</summary>
    private static readonly string Namespace = StringTable.GetPropertyName(-1584530028);

    /// <summary>Gets the value.</summary>
    /// <returns>The result.</returns>
    public LongValueProperty GetPrimaryStore() => _primaryStore;

    /// <summary>Sets the value.</summary>
    /// <param name="value">The value.</param>
    private void SetPrimaryStore(LongValueProperty value) => _primaryStore = value;

    /// <summary>Gets the value.</summary>
    /// <returns>The result.</returns>
    public BoolValueProperty GetSecondaryStore() => _secondaryStore;

    /// <summary>Sets the value.</summary>
    /// <param name="value">The value.</param>
    private void SetSecondaryStore(BoolValueProperty value) => _secondaryStore = value;

    /// <summary>Gets the value.</summary>
    /// <returns>The result.</returns>
    public StringValueProperty GetWriteQueue() => _writeQueue;

    /// <summary>Sets the value.</summary>
    /// <param name="value">The value.</param>
    private void SetWriteQueue(StringValueProperty value) => _writeQueue = value;

    /// <summary>Gets the value.</summary>
    /// <returns>The result.</returns>
    public StringValueProperty GetReadQueue() => _readQueue;

    /// <summary>Sets the value.</summary>
    /// <param name="value">The value.</param>
    private void SetReadQueue(StringValueProperty value) => _readQueue = value;

    /// <summary>Gets the value.</summary>
    /// <returns>The result.</returns>
    public CheckpointList<ConfigurationState> GetCheckpoints() => _checkpoints;

    /// <summary>Sets the value.</summary>
    /// <param name="value">The value.</param>
    private void SetCheckpoints(CheckpointList<ConfigurationState> value) => _checkpoints = value;

    /// <summary>Gets the value.</summary>
    /// <returns>The result.</returns>
    public DeferredValue<long> GetTickCounter() => _tickCounter;

    /// <summary>Sets the value.</summary>
    /// <param name="value">The value.</param>
    private void SetTickCounter(DeferredValue<long> value) => _tickCounter = value;

    /// <summary>Gets the value.</summary>
    /// <returns>The result.</returns>
    public EnumValueProperty<LogEvent> GetEventLog() => _eventLog;

    /// <summary>Sets the value.</summary>
    /// <param name="value">The value.</param>
    private void SetEventLog(EnumValueProperty<LogEvent> value) => _eventLog = value;

    /// <summary>Gets the value.</summary>
    /// <returns>The result.</returns>
    public StringValueProperty GetRetryPolicy() => _retryPolicy;

    /// <summary>Sets the value.</summary>
    /// <param name="value">The value.</param>
    private void SetRetryPolicy(StringValueProperty value) => _retryPolicy = value;

    /// <summary>Gets the value.</summary>
    /// <returns>The result.</returns>
    public StringValueProperty GetTimeoutPolicy() => _timeoutPolicy;

    /// <summary>Sets the value.</summary>
    /// <param name="value">The value.</param>
    private void SetTimeoutPolicy(StringValueProperty value) => _timeoutPolicy = value;

    /// <summary>Gets the value.</summary>
    /// <returns>The result.</returns>
    public StringValueProperty GetBackoffPolicy() => _backoffPolicy;

    /// <summary>Sets the value.</summary>
    /// <param name="value">The value.</param>
    private void SetBackoffPolicy(StringValueProperty value) => _backoffPolicy = value;

    /// <summary>Gets the value.</summary>
    /// <returns>The result.</returns>
    public StringValueProperty GetHealthCheck() => _healthCheck;

    /// <summary>Sets the value.</summary>
    /// <param name="value">The value.</param>
    private void SetHealthCheck(StringValueProperty value) => _healthCheck = value;

    /// <summary>Gets the value.</summary>
    /// <returns>The result.</returns>
    public StringValueProperty GetMetricsSink() => _metricsSink;

    /// <summary>Sets the value.</summary>
    /// <param name="value">The value.</param>
    private void SetMetricsSink(StringValueProperty value) => _metricsSink = value;

    /// <summary>Gets the value.</summary>
    /// <returns>The result.</returns>
    public EnumValueProperty<AlertEvent> GetAlertLog() => _alertLog;

    /// <summary>Sets the value.</summary>
    /// <param name="value">The value.</param>
    private void SetAlertLog(EnumValueProperty<AlertEvent> value) => _alertLog = value;

    /// <summary>Gets the value.</summary>
    /// <returns>The result.</returns>
    public StringValueProperty GetNotifier() => _notifier;

    /// <summary>Sets the value.</summary>
    /// <param name="value">The value.</param>
    private void SetNotifier(StringValueProperty value) => _notifier = value;

    /// <summary>Gets the value.</summary>
    /// <returns>The result.</returns>
    public StringValueProperty GetSchedulerHook() => _schedulerHook;

    /// <summary>Sets the value.</summary>
    /// <param name="value">The value.</param>
    private void SetSchedulerHook(StringValueProperty value) => _schedulerHook = value;

    /// <summary>Gets the value.</summary>
    /// <returns>The result.</returns>
    public StringValueProperty GetShutdownHook() => _shutdownHook;

    /// <summary>Sets the value.</summary>
    /// <param name="value">The value.</param>
    private void SetShutdownHook(StringValueProperty value) => _shutdownHook = value;

    /// <summary>Gets the value.</summary>
    /// <returns>The result.</returns>
    public StringValueProperty GetStartupHook() => _startupHook;

    /// <summary>Sets the value.</summary>
    /// <param name="value">The value.</param>
    private void SetStartupHook(StringValueProperty value) => _startupHook = value;

    /// <summary>Gets the value.</summary>
    /// <returns>The result.</returns>
    public StringValueProperty GetFlushHook() => _flushHook;

    /// <summary>Sets the value.</summary>
    /// <param name="value">The value.</param>
    private void SetFlushHook(StringValueProperty value) => _flushHook = value;

    /// <summary>Gets the value.</summary>
    /// <returns>The result.</returns>
    public StringValueProperty GetReconnectHook() => _reconnectHook;

    /// <summary>Sets the value.</summary>
    /// <param name="value">The value.</param>
    private void SetReconnectHook(StringValueProperty value) => _reconnectHook = value;

    /// <summary>Gets the value.</summary>
    /// <returns>The result.</returns>
    public StringValueProperty GetErrorHook() => _errorHook;

    /// <summary>Sets the value.</summary>
    /// <param name="value">The value.</param>
    private void SetErrorHook(StringValueProperty value) => _errorHook = value;

    /// <summary>Gets the value.</summary>
    /// <returns>The result.</returns>
    public BoolValueProperty GetClockSource() => _clockSource;

    /// <summary>Sets the value.</summary>
    /// <param name="value">The value.</param>
    private void SetClockSource(BoolValueProperty value) => _clockSource = value;

    /// <summary>Gets the value.</summary>
    /// <returns>The result.</returns>
    public BoolValueProperty GetLabelSource() => _labelSource;

    /// <summary>Sets the value.</summary>
    /// <param name="value">The value.</param>
    private void SetLabelSource(BoolValueProperty value) => _labelSource = value;
}
