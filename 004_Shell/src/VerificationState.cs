#nullable enable

/// <summary>
/// Where a verification of SMTP settings stands: either waiting for the code the service mailed to
/// the recipient, or failed with the service's error. The message is the service's protocol log.
/// </summary>
public readonly struct VerificationState
{
    private readonly bool awaitingCode;
    private readonly string recipient;
    private readonly string message;

    public VerificationState(bool awaitingCode, string recipient, string message, string? detail)
    {
        this.awaitingCode = awaitingCode;
        this.recipient = recipient;
        this.message = message;
        Detail = detail;
    }

    public string? Detail { get; }

    public bool IsAwaitingCode() => awaitingCode;

    public string GetRecipient() => recipient;

    public string GetMessage() => message;
}
