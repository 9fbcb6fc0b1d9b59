#nullable enable
using System;
using Obvilin.Service.Shared;

/// <summary>
/// A verification sent to the service and not yet answered: its token, the recipient of the code,
/// the tracked work, and the settings message that is sent once the code is confirmed.
/// </summary>
public sealed class VerificationOperation
{
    private readonly TrackingHandle tracking;
    private readonly Guid token;
    private readonly BlipSetSMTPSettingsMessageToService message;
    private readonly string recipient;
    private readonly Action<BlipSetSMTPSettingsMessageToService> onVerified;

    public VerificationOperation(TrackingHandle tracking, Guid token, BlipSetSMTPSettingsMessageToService message, string recipient, Action<BlipSetSMTPSettingsMessageToService> onVerified)
    {
        this.tracking = tracking;
        this.token = token;
        this.message = message;
        this.recipient = recipient;
        this.onVerified = onVerified;
    }

    public Guid GetToken() => token;

    public string GetRecipient() => recipient;

    public TrackingHandle GetTracking() => tracking;

    /// <summary>
    /// Sends the held settings message.
    /// </summary>
    public void Complete() => onVerified(message);
}
