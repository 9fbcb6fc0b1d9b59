/*
 * Abstract service base that keeps the configuration and logger passed to its constructor and
 * exposes them to subclasses, which must supply StartCore and StopCore.
 */
using Microsoft.Extensions.Configuration;

using Microsoft.Extensions.Logging;

public abstract class ConfiguredService : ServiceBase3
{
    private IConfiguration configuration;

    private ILogger<ConfiguredService> logger;

    public abstract void StartCore();
    public abstract void StopCore();

    public ConfiguredService(
        IConfiguration configuration,
        ILogger<ConfiguredService> logger)
    {
        this.configuration = configuration;
        this.logger = logger;
    }

    public IConfiguration GetConfiguration() => configuration;
    public ILogger<ConfiguredService> GetLogger() => logger;
}
