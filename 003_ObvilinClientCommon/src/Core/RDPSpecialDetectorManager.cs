using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Text;

namespace Obvilin.ClientCommon.Core
{
    /// <summary>
    /// One RDP login attempt seen by the special RDP detector.
    /// </summary>
    public sealed class RDPLoginEvent
    {
        public RDPLoginEvent(RDPLoginEventType rdpLoginEventType, IPAddress ipAddress, DateTime timeStamp)
        {
            RDPLoginEventType = rdpLoginEventType;
            IPAddress = ipAddress;
            TimeStamp = timeStamp;
        }

        public RDPLoginEventType RDPLoginEventType { get; private set; }
        public IPAddress IPAddress { get; private set; }
        public DateTime TimeStamp { get; private set; }
    }

    /// <summary>
    /// Runs the special RDP detector program next to this assembly as a child process while
    /// Enabled, and publishes the logins it reports on LoginObservable. The child gets our process
    /// ID, so it ends when we do, and the RDP port to watch. It writes one line per message,
    /// "type|payload": application-log and error-log carry Base64 UTF-8 text, and detection carries
    /// "f|pf|ps", the time in ticks, the address and the port.
    /// </summary>
    public class RDPSpecialDetectorManager
    {
        public const string SpecialRDPDetectorFileName = "Obvilin.SpecialRdpDetector.exe";
        private const ushort DefaultRdpPort = 3389;

        private static readonly RDPSpecialDetectorManager _shared = new RDPSpecialDetectorManager();
        private static bool _forceAllowed;

        private readonly object _lock = new object();
        private readonly Subject<RDPLoginEvent> _logins = new Subject<RDPLoginEvent>();
        private bool _enabled;
        private ushort _rdpPort = DefaultRdpPort;
        private Process _process;

        public static RDPSpecialDetectorManager Shared
        {
            get { return _shared; }
        }

        /// <summary>
        /// Lets the detector run whatever the Windows version.
        /// </summary>
        public static void SetForceAllowed()
        {
            _forceAllowed = true;
        }

        /// <summary>
        /// The network-traffic detector is for Windows 6.x (Vista to 8.1, Server 2008 to 2012 R2).
        /// </summary>
        public static bool HasRightWindowsVersionToUseSpecialDetector
        {
            get { return _forceAllowed || Environment.OSVersion.Version.Major == 6; }
        }

        public static string PathToSpecialRDPDetector
        {
            get { return Path.Combine(Path.GetDirectoryName(typeof(RDPSpecialDetectorManager).Assembly.Location), SpecialRDPDetectorFileName); }
        }

        public IObservable<RDPLoginEvent> LoginObservable
        {
            get { return _logins.AsObservable(); }
        }

        /// <summary>
        /// Setting true starts the detector (when the Windows version allows it and the program is
        /// there); setting false stops it.
        /// </summary>
        public bool Enabled
        {
            get { return _enabled; }
            set
            {
                lock (_lock)
                {
                    _enabled = value;
                    Restart();
                }
            }
        }

        /// <summary>
        /// A change restarts a running detector on the new port.
        /// </summary>
        public ushort RdpPort
        {
            get { return _rdpPort; }
            set
            {
                lock (_lock)
                {
                    if (_rdpPort == value) return;
                    _rdpPort = value;
                    if (_process != null) Restart();
                }
            }
        }

        private void Restart()
        {
            StopProcess();
            if (!_enabled || !HasRightWindowsVersionToUseSpecialDetector) return;
            var path = PathToSpecialRDPDetector;
            if (!File.Exists(path))
            {
                wLog2.Log(String.Format("Special RDP detector not found at {0}", path), wLog2.ERROR);
                return;
            }
            var arguments = String.Format("--parentpid={0} --port={1}", Process.GetCurrentProcess().Id, _rdpPort);
            var startInfo = new ProcessStartInfo
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                CreateNoWindow = true,
                WorkingDirectory = Path.GetDirectoryName(path),
            };
            // Elsewhere than Windows the .NET program runs through mono.
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                startInfo.FileName = path;
                startInfo.Arguments = arguments;
            }
            else
            {
                startInfo.FileName = "mono";
                startInfo.Arguments = "\"" + path + "\" " + arguments;
            }
            var process = new Process { StartInfo = startInfo };
            process.OutputDataReceived += (sender, args) => HandleLine(args.Data);
            try
            {
                process.Start();
                process.BeginOutputReadLine();
                _process = process;
                wLog2.Log(String.Format("Started special RDP detector, process {0}, port {1}", process.Id, _rdpPort), wLog2.INFO);
            }
            catch (Exception e)
            {
                wLog2.Log(String.Format("Could not start special RDP detector {0}: {1}", path, e), wLog2.ERROR);
                process.Dispose();
            }
        }

        private void StopProcess()
        {
            if (_process == null) return;
            try
            {
                if (!_process.HasExited) _process.Kill();
            }
            catch (InvalidOperationException)
            {
            }
            _process.Dispose();
            _process = null;
        }

        /// <summary>
        /// Lines of an unknown type or that do not parse are logged and dropped.
        /// </summary>
        internal void HandleLine(string line)
        {
            if (line == null) return;
            var separator = line.IndexOf('|');
            var type = separator < 0 ? line : line.Substring(0, separator);
            var payload = separator < 0 ? "" : line.Substring(separator + 1);
            try
            {
                switch (type)
                {
                    case "application-log":
                        wLog2.Log("Special RDP detector: " + Decode(payload), wLog2.INFO);
                        return;
                    case "error-log":
                        wLog2.Log("Special RDP detector error: " + Decode(payload), wLog2.ERROR);
                        return;
                    case "detection":
                        var detection = ParseDetection(payload);
                        if (detection != null)
                        {
                            _logins.OnNext(detection);
                            return;
                        }
                        break;
                }
            }
            catch (FormatException)
            {
            }
            wLog2.Log("Special RDP detector line not understood: " + line, wLog2.ERROR);
        }

        private static string Decode(string base64)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(base64));
        }

        private static RDPLoginEvent ParseDetection(string payload)
        {
            var fields = payload.Split('|');
            if (fields.Length != 4) return null;
            RDPLoginEventType eventType;
            switch (fields[0])
            {
                case "f":
                    eventType = RDPLoginEventType.KnownFailure;
                    break;
                case "pf":
                    eventType = RDPLoginEventType.PossibleFailure;
                    break;
                case "ps":
                    eventType = RDPLoginEventType.PossibleSuccess;
                    break;
                default:
                    return null;
            }
            long ticks;
            IPAddress address;
            if (!long.TryParse(fields[1], out ticks) || ticks < DateTime.MinValue.Ticks || ticks > DateTime.MaxValue.Ticks) return null;
            if (!IPAddress.TryParse(fields[2], out address)) return null;
            return new RDPLoginEvent(eventType, address, new DateTime(ticks, DateTimeKind.Utc));
        }
    }
}
