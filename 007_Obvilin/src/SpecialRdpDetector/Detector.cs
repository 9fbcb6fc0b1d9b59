using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Obvilin.SpecialRdpDetector
{
    /// <summary>
    /// Watches the TCP connections to one port on one IPv4 interface through a raw socket, so the
    /// port itself stays with the RDP server. Each connection is reported once through
    /// Logger.LogDetection with the remote address and port:
    /// still open SuccessAfter after its SYN: PossibleSuccess (a session is running);
    /// closed sooner by the server (FIN or RST from the watched port): KnownFailure;
    /// closed sooner by the remote side: PossibleFailure (failed or cancelled).
    /// </summary>
    public class Detector
    {
        public static readonly TimeSpan SuccessAfter = TimeSpan.FromSeconds(15);

        const int FIN = 0x01, SYN = 0x02, RST = 0x04, ACK = 0x10;

        private readonly IPAddress _address;
        private readonly ushort _port;
        private readonly Socket _socket;
        private readonly Dictionary<IPEndPoint, DateTime> _open = new Dictionary<IPEndPoint, DateTime>();
        private readonly Timer _successTimer;

        public bool SuccessfullyListening { get; private set; }

        public Detector(IPAddress address, ushort port)
        {
            _address = address;
            _port = port;
            try
            {
                if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                {
                    _socket = new Socket(AddressFamily.InterNetwork, SocketType.Raw, ProtocolType.IP);
                    _socket.Bind(new IPEndPoint(address, 0));
                    _socket.IOControl(IOControlCode.ReceiveAll, BitConverter.GetBytes(1), new byte[4]);
                }
                else
                {
                    // A raw TCP socket receives every TCP packet that arrives for this address.
                    _socket = new Socket(AddressFamily.InterNetwork, SocketType.Raw, ProtocolType.Tcp);
                    _socket.Bind(new IPEndPoint(address, 0));
                }
            }
            catch (Exception ex)
            {
                Logger.LogError($"Could not watch interface {address} port {port}: {ex.Message}");
                return;
            }
            SuccessfullyListening = true;
            _successTimer = new Timer(_ => ReportLongConnections(), null, TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(1));
            new Thread(ReceiveLoop) { IsBackground = true, Name = $"Detector {address}:{port}" }.Start();
        }

        private void ReceiveLoop()
        {
            var buffer = new byte[65536];
            while (true)
            {
                int length;
                try
                {
                    length = _socket.Receive(buffer);
                }
                catch (Exception ex)
                {
                    Logger.LogError($"Stopped watching interface {_address} port {_port}: {ex.Message}");
                    return;
                }
                HandlePacket(buffer, length);
            }
        }

        private void HandlePacket(byte[] p, int length)
        {
            if (length < 20 || (p[0] >> 4) != 4 || p[9] != (byte)ProtocolType.Tcp)
            {
                return;
            }
            int ihl = (p[0] & 0x0F) * 4;
            if (length < ihl + 14)
            {
                return;
            }
            var source = new IPAddress(new[] { p[12], p[13], p[14], p[15] });
            var destination = new IPAddress(new[] { p[16], p[17], p[18], p[19] });
            ushort sourcePort = (ushort)((p[ihl] << 8) | p[ihl + 1]);
            ushort destinationPort = (ushort)((p[ihl + 2] << 8) | p[ihl + 3]);
            int flags = p[ihl + 13];

            bool toServer = destinationPort == _port && destination.Equals(_address);
            bool fromServer = sourcePort == _port && source.Equals(_address);
            if (!toServer && !fromServer)
            {
                return;
            }
            var remote = toServer ? new IPEndPoint(source, sourcePort) : new IPEndPoint(destination, destinationPort);

            Logger.DetectionType? verdict = null;
            lock (_open)
            {
                if (toServer && (flags & SYN) != 0 && (flags & ACK) == 0)
                {
                    _open[remote] = DateTime.UtcNow;
                }
                else if ((flags & (FIN | RST)) != 0 && _open.Remove(remote))
                {
                    verdict = fromServer ? Logger.DetectionType.KnownFailure : Logger.DetectionType.PossibleFailure;
                }
            }
            if (verdict.HasValue)
            {
                Logger.LogDetection(verdict.Value, DateTime.UtcNow, remote.Address, (ushort)remote.Port);
            }
        }

        private void ReportLongConnections()
        {
            var running = new List<IPEndPoint>();
            lock (_open)
            {
                foreach (var connection in _open)
                {
                    if (DateTime.UtcNow - connection.Value >= SuccessAfter)
                    {
                        running.Add(connection.Key);
                    }
                }
                foreach (var remote in running)
                {
                    _open.Remove(remote);
                }
            }
            foreach (var remote in running)
            {
                Logger.LogDetection(Logger.DetectionType.PossibleSuccess, DateTime.UtcNow, remote.Address, (ushort)remote.Port);
            }
        }
    }
}
