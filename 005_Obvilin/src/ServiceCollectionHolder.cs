/*
 * A process-wide holder for one IServiceCollection, reached through GetInstance. The public
 * constructor also allows separate instances, each with its own slot, which is null until set.
 */
using Microsoft.Extensions.DependencyInjection;

public sealed class ServiceCollectionHolder
{
	private IServiceCollection? _svc;

	public ServiceCollectionHolder()
	{
	}

	private static readonly ServiceCollectionHolder _instance = new ServiceCollectionHolder();

	public static ServiceCollectionHolder GetInstance()
	{
		return _instance;
	}

	public IServiceCollection? GetServices()
	{
		return _svc;
	}

	public void SetServices(IServiceCollection? svc)
	{
		_svc = svc;
	}
}
