using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading;
using Obvilin.ClientCommon.Core;
using Xunit;

namespace Obvilin.Client.Tests
{
    public class RDPSpecialDetectorManagerTests
    {
        /// <summary>
        /// Starts the real Obvilin.SpecialRdpDetector.exe (copied next to the tests) as a child, connects to the
        /// port it watches until a detection arrives on LoginObservable.
        /// </summary>
        [Fact]
        public void ChildDetectorConnectionArrivesAsLoginEvent()
        {
            // The detector watches the addresses the host name resolves to; this listener plays the RDP server.
            var address = Dns.GetHostEntry(Dns.GetHostName()).AddressList.First(a => a.AddressFamily == AddressFamily.InterNetwork);
            var listener = new TcpListener(address, 0);
            listener.Start();
            var port = (ushort)((IPEndPoint)listener.LocalEndpoint).Port;

            RDPSpecialDetectorManager.SetForceAllowed();
            var manager = RDPSpecialDetectorManager.Shared;
            var first = manager.LoginObservable.FirstAsync().Timeout(TimeSpan.FromSeconds(30)).Replay();
            using (first.Connect())
            {
                manager.RdpPort = port;
                manager.Enabled = true;
                try
                {
                    var login = first.ToTask();
                    while (!login.Wait(500))
                    {
                        new TcpClient(address.ToString(), port).Close();
                        listener.AcceptTcpClient().Close();
                    }
                    Assert.Equal(address, login.Result.IPAddress);
                    Assert.Equal(RDPLoginEventType.PossibleFailure, login.Result.RDPLoginEventType);
                    Assert.True(Math.Abs((DateTime.UtcNow - login.Result.TimeStamp).TotalMinutes) < 5);
                }
                finally
                {
                    manager.Enabled = false;
                    listener.Stop();
                }
            }
        }
    }
}
