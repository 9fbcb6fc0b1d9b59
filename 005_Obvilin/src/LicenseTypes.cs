#nullable enable
using System;

/// <summary>
/// How the licence lets the service run right now.
/// </summary>
public enum LicenseState
{
    Unknown,
    NoValidLicenseTokenOrTrial,
    NoContactWithLicenseServer,
    Trial,
    ValidLicenseToken
}

/// <summary>
/// The running licence as the last check left it: its state, until when the service may run on
/// it, and whether that comes from a stored check because the licence server could not be reached.
/// </summary>
internal sealed class ReportSnapshot
{
    private readonly LicenseState state;
    private readonly DateTime? allowRunningUntil;
    private readonly bool? isOffline;

    private ReportSnapshot(LicenseState state, DateTime? allowRunningUntil, bool? isOffline)
    {
        this.state = state;
        this.allowRunningUntil = allowRunningUntil;
        this.isOffline = isOffline;
    }

    public static ReportSnapshot Unknown() => new ReportSnapshot(LicenseState.Unknown, null, null);

    public static ReportSnapshot Unlicensed() => new ReportSnapshot(LicenseState.NoValidLicenseTokenOrTrial, null, false);

    public static ReportSnapshot Licensed(DateTime validUntil) => new ReportSnapshot(LicenseState.ValidLicenseToken, validUntil, false);

    public static ReportSnapshot Trial(DateTime? trialEnds) => new ReportSnapshot(LicenseState.Trial, trialEnds, false);

    /// <summary>
    /// Running on a stored check while the licence server cannot be reached, until the given time.
    /// </summary>
    public static ReportSnapshot Cached(DateTime allowOfflineUntil) => new ReportSnapshot(LicenseState.NoContactWithLicenseServer, allowOfflineUntil, true);

    public LicenseState GetState() => state;

    public DateTime? GetAllowRunningUntil() => allowRunningUntil;

    public DateTime? GetExpiry() => allowRunningUntil;

    public bool? GetIsOffline() => isOffline;

    /// <summary>
    /// A valid licence token without an end date.
    /// </summary>
    public bool IsIndefinite() => state == LicenseState.ValidLicenseToken && !allowRunningUntil.HasValue;

    public bool IsValid() => state == LicenseState.Trial || state == LicenseState.ValidLicenseToken;

    public bool IsUsable() => state != LicenseState.Unknown;

    /// <summary>
    /// Whether the service may run on it now: a trial or token not yet expired, or a stored check
    /// within its offline grace.
    /// </summary>
    public bool AllowsRunning() => (IsValid() || state == LicenseState.NoContactWithLicenseServer) && (!allowRunningUntil.HasValue || allowRunningUntil.Value > DateTime.UtcNow);

    public string GetDescription() => state + " " + allowRunningUntil?.ToString("O") + " " + isOffline;

    public override string ToString() => GetDescription();
}

/// <summary>
/// The licensed product as the last check described it: whether it may operate, whether it is a
/// trial, when the check was made and when the licence expires.
/// </summary>
internal sealed class ScheduleState
{
    private readonly bool isActive;
    private readonly bool isVisible;
    private readonly DateTime scheduledAt;
    private readonly DateTime? expiresAt;

    public ScheduleState(bool isActive, bool isVisible, DateTime scheduledAt, DateTime? expiresAt)
    {
        this.isActive = isActive;
        this.isVisible = isVisible;
        this.scheduledAt = scheduledAt;
        this.expiresAt = expiresAt;
    }

    public bool GetIsActive() => isActive;

    public bool GetIsVisible() => isVisible;

    public DateTime GetScheduledAt() => scheduledAt;

    public DateTime? GetExpiresAt() => expiresAt;
}

/// <summary>
/// The licence the detection engine runs under; there is none while the licence does not allow
/// running.
/// </summary>
internal sealed class TraceRecord
{
    private readonly ReportSnapshot source;

    private TraceRecord(ReportSnapshot source)
    {
        this.source = source;
    }

    public static TraceRecord? Create(ReportSnapshot snapshot) => snapshot != null && snapshot.AllowsRunning() ? new TraceRecord(snapshot) : null;

    public ReportSnapshot GetSource() => source;
}

/// <summary>
/// Lets blocking happen only while the licence allows running, and mails a licence problem to the
/// licence-info recipients.
/// </summary>
internal sealed class LicenseGate
{
    private readonly LicenseChecker checker;
    private SmtpReportSender? reporter;

    public LicenseGate(LicenseChecker checker)
    {
        this.checker = checker;
    }

    public void AttachReporter(SmtpReportSender sender)
    {
        reporter = sender;
    }

    public bool IsOpen() => checker.GetLicenseState().Value().AllowsRunning();
}
