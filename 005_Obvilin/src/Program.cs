using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

/// <summary>
/// The service's start: takes the options it was started with (command line, environment,
/// appsettings: RootFolder, ListenPort, BlockingSpecialMode), then serves HTTP and WebSocket on the
/// port ListenPortResolver elects (8776 unless ListenPort says otherwise) and, once started, runs LAN
/// discovery on UDP 8778/8779.
/// </summary>
internal static class Program
{
    public static void Main(string[] args)
    {
        Build(args).Run();
    }

    internal static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        var configuration = builder.Configuration;
        GitContext.SetCurrent(new GitContext(configuration.GetValue<int?>("ListenPort"), configuration.GetValue("BlockingSpecialMode", BlockingSpecialMode.NoSpecialMode)));
        var appContext = new AppContext(new FolderPath(configuration.GetValue("RootFolder", builder.Environment.ContentRootPath)));
        builder.Services.AddSingleton(appContext);
        builder.WebHost.ConfigureKestrel(options => options.ListenAnyIP(ListenPortResolver.GetListenPort(), listen => { }));

        var app = builder.Build();
        app.UseWebSockets();
        app.MapGet("/", GreetingEndpoints.WriteGreetingAsync);
        app.Lifetime.ApplicationStarted.Register(() => StartDiscovery(app));
        return app;
    }

    /// <summary>
    /// LAN discovery on UDP 8778/8779 answers probes and announces the node's identity and the port
    /// the service listens on.
    /// </summary>
    private static void StartDiscovery(WebApplication app)
    {
        var loggerFactory = app.Services.GetRequiredService<ILoggerFactory>();
        var certificates = new NodeCertificateService();
        var discovery = new LanDiscoveryService();
        discovery.Attach(new TokenIssuer(certificates.CurrentSession, () => (ushort)ListenPortResolver.GetListenPort()), certificates.CurrentSession, new UptimeService(certificates), loggerFactory.CreateLogger<LanDiscoveryService>());
        app.Lifetime.ApplicationStopping.Register(discovery.Stop);
    }
}
