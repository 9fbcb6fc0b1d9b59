using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

/// <summary>
/// The service's start: takes the options it was started with (command line, environment,
/// appsettings: RootFolder, ListenPort, BlockingSpecialMode), then serves HTTP and WebSocket on the
/// port ListenPortResolver elects (8776 unless ListenPort says otherwise).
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
        return app;
    }
}
