namespace Obvilin.Service
{
    using Obvilin.Client;

    /// <summary>
    /// A hub both sends service events and takes subscriptions to them.
    /// </summary>
    public interface IServiceEventHub : IServiceEventsPublisher, IServiceEventsSubscriber
    {
    }
}
