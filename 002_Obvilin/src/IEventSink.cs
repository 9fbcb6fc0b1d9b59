/// <summary>
/// Both sides of the service-event channel in one: publishing and subscribing.
/// </summary>
public interface IEventSink : IEventPublisher, IServiceEventSubscriber
{
}
