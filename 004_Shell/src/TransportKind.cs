/// <summary>
/// Two transports: plain UDP or a relay tunnel.
/// </summary>
public enum TransportKind
{
    Udp,
    RelayTunnel
}
