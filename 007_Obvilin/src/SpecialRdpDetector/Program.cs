/*
 * Opens one Detector per IPv4 address of the local host on a port, 3389 unless --port overrides
 * it, reports through Logger, then blocks for ever while the detectors work. Without any argument
 * starting with --parentpid it switches Logger to human mode before anything is logged. With a
 * valid parent PID it watches that process and exits when the parent ends. Arguments are checked
 * one by one, and unknown or unparsable ones are logged as errors without stopping startup. If no
 * detector reports SuccessfullyListening the process exits at once; if only some do, it warns and
 * carries on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Net;
using Obvilin.SpecialRdpDetector;
using System.Net.Sockets;
using System.Diagnostics;

namespace Obvilin.SpecialRdpDetector
{
    class Program
    {
        static void Main(string[] args)
        {
            // The handler only logs; the runtime still ends the process after an unhandled
            // exception.
            AppDomain.CurrentDomain.UnhandledException += (sender, eventArgs) => {
                Logger.LogError($"Unhandled exception! {eventArgs.ExceptionObject.ToString()}");
            };

            ushort port = 3389;
            int? parentPid = null;
            Process parentProcess = null;

            // A prefix check, so even a malformed "--parentpid=abc" keeps the encoded mode and is
            // then reported as unrecognized below.
            if (!args.Any(s => s.StartsWith("--parentpid")))
            {
                // No parent PID detected. Engage human mode for readable console messages and a plain text disk log.
                Logger.SetHumanMode();
            }

            foreach (string arg in args)
            {
                // \d+ accepts any number of digits; "--port=70000" matches here but fails
                // ushort.TryParse, logs an error and keeps 3389.
                Match optPort = Regex.Match(arg, @"^--port=(?<port>\d+)$");
                Match optParentPid = Regex.Match(arg, @"^--parentpid=(?<parentpid>\d+)$");

                if (optPort.Success)
                {
                    string portStr = optPort.Groups["port"].Value;
                    ushort customPort;
                    if (ushort.TryParse(portStr, out customPort))
                    {
                        port = customPort;
                        Logger.LogApplication($"Using override port {port}");
                    }
                    else
                    {
                        Logger.LogError($"Could not parse override port {portStr}");
                    }
                }
                else if (optParentPid.Success)
                {
                    string parentPidStr = optParentPid.Groups["parentpid"].Value;
                    int customParentPid;
                    if (int.TryParse(parentPidStr, out customParentPid))
                    {
                        try{
                            parentPid = customParentPid;
                            // Throws when no process has that PID; the catch leaves parentProcess
                            // null, so the program runs without a parent watch.
                            parentProcess = Process.GetProcessById(parentPid.Value);
                            Logger.LogApplication($"Parent process has PID {parentPid}");
                        }
                        catch(Exception ex)
                        {
                            Logger.LogError($"Could not detect parent process {parentPidStr}: {ex}");
                        }
                    }
                    else
                    {
                        Logger.LogError($"Could not parse parent process PID {parentPidStr}");
                    }
                }
                else
                {
                    Logger.LogError($"Unrecognized argument {arg}");
                }
            }

            if (parentProcess != null)
            {
                parentProcess.Exited += (sender, eventArgs) => {
                    ExitBecauseParentProcessExited(parentProcess);
                };

                // Catches a parent that has already ended; Exited is only raised once
                // EnableRaisingEvents is set below.
                if (parentProcess.HasExited)
                {
                    ExitBecauseParentProcessExited(parentProcess);
                }

                parentProcess.EnableRaisingEvents = true;
            }

            Logger.LogApplication($"Using port {port}");
            if (parentProcess != null)
            {
                Logger.LogApplication($"Will exit when process {parentProcess.Id} exits");
            }

            List<Detector> detectors = new List<Detector>();
            // Addresses come from resolving the host's own name, so an interface missing from that
            // lookup gets no detector.
            var hostEntry = Dns.GetHostEntry(Dns.GetHostName());

            var addressList = hostEntry.AddressList
                .Where(x => x.AddressFamily == AddressFamily.InterNetwork) // IPv4 only 
                .ToList();
            foreach (var address in addressList) {
                Logger.LogApplicationHumanMode($"Listening to IPv4 interface {address}");
                Detector detector = new Detector(address, port);
                detectors.Add(
                    detector
                );
            }

            // Example: three IPv4 addresses with two detectors listening gives the warning "2 out
            // of 3".
            int experimentedWithPorts = detectors.Count;
            int workingPorts = detectors.Count(d => d.SuccessfullyListening);
            if(workingPorts == 0)
            {
                Logger.LogError("RDP Detector could not listen on *any* interface. Giving up.");
                Logger.LogError("Ending RDP Detector process.");
                // Exits with code 0 even though nothing could listen.
                Environment.Exit(0);
            }
            else if(workingPorts < experimentedWithPorts)
            {
                Logger.LogError($"RDP Detector could only listen on *some* interfaces. ({workingPorts} out of {experimentedWithPorts})");
                Logger.LogError("Continuing, but accuracy may be degraded. Some interfaces are not possible to listen on.");
            }
            else
            {
                // All ports working fine.
            }

            // Never signalled, so the main thread waits for ever; the process ends through
            // Environment.Exit from the parent watch or from outside.
            var manualResetEvent = new ManualResetEvent(false);
            manualResetEvent.WaitOne();
        }

        /// <summary>
        /// Ends the whole process with code 0, whether called from the Exited event or directly
        /// from Main.
        /// </summary>
        private static void ExitBecauseParentProcessExited(Process parentProcess){
            Environment.Exit(0);
        }
    }
}
