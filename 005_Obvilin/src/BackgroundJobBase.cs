using System;
using System.Threading;

/// <summary>
/// Start receives the host services and a stopping token; subclasses keep the options passed at
/// construction.
/// </summary>
internal abstract class BackgroundJobBase
{
    private readonly BlipConfig options;

    public abstract void Start(IServiceProvider services, CancellationToken stoppingToken);

    protected BackgroundJobBase(BlipConfig options)
    {
        this.options = options;
    }

    protected BlipConfig GetServices()
    {
        return options;
    }
}
