/// <summary>
/// The TLS mode of an SMTP connection, and the kind of a client.
/// </summary>
public enum ModeKind
{
    NoTLS,
    StartTLS,
    ImplicitTLS,
    StandardClient,
    RestClient,
    Service
}
