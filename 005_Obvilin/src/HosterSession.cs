#nullable enable
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Obvilin.BlipData.ObvilinService.Hoster;

/// <summary>
/// A blocking provider as the engine drives it: the addresses it blocks, and the peer lists and
/// changes it reports back.
/// </summary>
internal interface IPeerDiscovery
{
    Task SubscribeAsync(Action<ObjectBase> callback, CancellationToken cancellation);

    void RequestRefresh();

    void ReplaceAddresses(IReadOnlyList<AddressRecord> addresses);

    void AddAddresses(IReadOnlyList<AddressRecord> addresses);

    void RemoveAddresses(IReadOnlyList<long> ids);

    string GetFriendlyName();

    string GetDescription();

    string GetCategory();
}

/// <summary>
/// The addresses a blocking provider reports it holds.
/// </summary>
internal sealed class PeerListMessage : ObjectBase
{
    private readonly IReadOnlyList<AddressRecord> addresses;

    public PeerListMessage(IReadOnlyList<AddressRecord> addresses)
    {
        this.addresses = addresses;
    }

    public IReadOnlyList<AddressRecord> GetAddresses() => addresses;
}

/// <summary>
/// A session with the blocking provider the hosted settings name: connects to it, keeps the peer
/// list it last reported and can drop it again. Only the providers this build holds can be
/// chosen; with none, the session stays unconnected.
/// </summary>
internal sealed class HosterSession
{
    private static ImmutableDictionary<string, Func<AppContext, ILoggerFactory, IPeerDiscovery>> providers = ImmutableDictionary<string, Func<AppContext, ILoggerFactory, IPeerDiscovery>>.Empty;

    private readonly ILogger<HosterSession> logger;
    private readonly IPeerDiscovery? discovery;
    private ImmutableList<AddressRecord> peers = ImmutableList<AddressRecord>.Empty;

    public HosterSession(Root root, ClientStateDatabase config, ReportWriterFactory text, ILogger<HosterSession> logger, ILoggerFactory loggerFactory, AppContext context, SessionHolder names, CancellationToken cancellation)
    {
        this.logger = logger;
        string? name = root.Configuration.Settings.BlockingProvider.Value;
        if (name != null && providers.TryGetValue(name, out var create))
        {
            discovery = create(context, loggerFactory);
        }
        logger.LogInformation(nameof(HosterSession) + " {Provider} {Found}", name, discovery != null);
    }

    /// <summary>
    /// Makes a provider choosable by name.
    /// </summary>
    public static void RegisterProvider(string name, Func<AppContext, ILoggerFactory, IPeerDiscovery> create)
    {
        providers = providers.SetItem(name, create);
    }

    public async Task ConnectAsync(Action<ObjectBase> callback, CancellationToken cancellation)
    {
        if (discovery == null)
        {
            return;
        }
        await discovery.SubscribeAsync(message =>
        {
            if (message is PeerListMessage list)
            {
                peers = ImmutableList.CreateRange(list.GetAddresses());
            }
            callback(message);
        }, cancellation);
        discovery.RequestRefresh();
    }

    public IPeerDiscovery? GetPeerDiscovery() => discovery;

    public ImmutableList<AddressRecord> GetPeers() => peers;

    /// <summary>
    /// The provider drops every address it holds.
    /// </summary>
    public void Reset()
    {
        discovery?.ReplaceAddresses(Array.Empty<AddressRecord>());
        peers = ImmutableList<AddressRecord>.Empty;
    }
}
