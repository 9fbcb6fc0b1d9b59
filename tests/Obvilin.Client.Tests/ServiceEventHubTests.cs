using System;
using Obvilin.Client;
using Obvilin.Service;
using Xunit;

namespace Obvilin.Client.Tests
{
    // The in-process hub that delivers events sent to self (the window's hub before it reaches the service).
    public class ServiceEventHubTests
    {
        [Fact]
        public void HandlerThatDisposesItsSubscriptionLetsTheOthersReceiveTheEvent()
        {
            var hub = new AllowLoopbackServiceEventsEventHub();
            int received = 0;
            IDisposable once = null;
            once = hub.SubscribeToEvent(_ => { received++; once.Dispose(); }, "Settings");
            hub.SubscribeToEvent(_ => received++, "Settings");

            hub.SendEvent(new DatabaseChangeServiceEvent("Settings"), includingToSelf: true);

            Assert.Equal(2, received);
        }
    }
}
