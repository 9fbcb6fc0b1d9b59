#nullable enable

/// <summary>
/// SMTP settings to save; with a verification address, the service first mails a code there and
/// the settings are saved once the code is entered.
/// </summary>
public sealed class SaveRequest
{
    private readonly ClientIdentity settings;

    public SaveRequest(ClientIdentity settings, string? verificationAddress)
    {
        this.settings = settings;
        VerificationAddress = verificationAddress;
    }

    public string? VerificationAddress { get; }

    public ClientIdentity GetSettings() => settings;
}
