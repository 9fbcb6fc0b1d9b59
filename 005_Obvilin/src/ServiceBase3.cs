/// <summary>
/// Base of the top-level service that the host starts and stops.
/// </summary>
public abstract class ServiceBase3
{
}
