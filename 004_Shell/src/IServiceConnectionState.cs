/*
 * Shared mutable state for one service connection, read and written through get/set pairs and
 * properties. Most values are nullable, so each can be cleared; only the running flag, the client
 * and server names and the readable status are declared without it. Metrics are stored with their
 * DateTime in one tuple, so both change together.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;

internal interface IServiceConnectionState
{
    ConnectionConfig? GetConnection();
    void SetConnection(ConnectionConfig? connection);
    string? EndpointText { get; set; }
    (IReadOnlyList<Obvilin.Service.Shared.BlipMetric>, DateTime)? LatestMetrics { get; set; }
    Obvilin.Service.Shared.BlipHelloFromService? GetHello();
    void SetHello(Obvilin.Service.Shared.BlipHelloFromService? hello);
    X509Certificate2? GetCertificate();
    void SetCertificate(X509Certificate2? certificate);
    bool IsRunning();
    void SetRunning(bool running);
    string ClientName { get; set; }
    AuthChallenge? GetPolicy();
    void SetPolicy(AuthChallenge? policy);
    AccessLevel? GetLastSeen();
    void SetLastSeen(AccessLevel? lastSeen);
    string ServerName { get; set; }
    Obvilin.BlipData.ObvilinService.Client.Root? GetRoot();
    void SetRoot(Obvilin.BlipData.ObvilinService.Client.Root? root);
    LampStatus ReadableConnectionStatus { get; set; }
}
