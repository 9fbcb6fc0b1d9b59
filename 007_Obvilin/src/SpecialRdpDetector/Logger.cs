/*
 * Writes application, error and detection messages to the console, and in human mode also appends
 * them with a timestamp to a text file. In the default mode each application or error message is
 * UTF-8 then base64 encoded and printed as "type|message", so the line splits cleanly on its first
 * bar. Human mode prints application messages as they are. SetHumanMode must run before other
 * messages for them to be plain and reach the file, since _filename stays null until then.
 */
using System;
using System.Net;
using System.Text;
using System.IO;

namespace Obvilin.SpecialRdpDetector
{
    public static class Logger
    {
        /// <summary>
        /// Serialises file appends across threads; console writes happen outside it.
        /// </summary>
        private static readonly object _lock = new object();
        private static string _filename = null;

        /// <summary>
        /// Set only by SetHumanMode; it changes both the encoding and the console format.
        /// </summary>
        private static bool _human = false;

        public static void LogApplicationHumanMode(string msg)
        {
            if (_human)
            {
                Log("application-log", Encode(msg));
            }
        }
        public static void LogApplication(string msg)
        {
            Log("application-log", Encode(msg));
        }
        public static void LogError(string msg)
        {
            Log("error-log", Encode(msg));
        }
        private static void Log(string type, string msg)
        {
            // Only application messages drop the type prefix in human mode; errors and detections
            // keep it.
            if (_human && type == "application-log")
            {            
                Console.WriteLine(msg);
            }
            else
            {
                Console.WriteLine($"{type}|{msg}");
            }

            if (_filename != null)
            {
                lock (_lock)
                {
                    // Each entry takes two lines: timestamp and type, then the message.
                    File.AppendAllText(_filename, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {type}{Environment.NewLine}{msg}{Environment.NewLine}");
                }
            }
        }

        private static string Encode(string stringToBeEncoded){
            if(_human)
            {
                return stringToBeEncoded;
            }
            else
            {
                // Base64 output holds no bars or line breaks, so a message cannot break the
                // "type|message" line apart.
                return Convert.ToBase64String(Encoding.UTF8.GetBytes(stringToBeEncoded));
            }
        }

        public enum DetectionType {
            KnownFailure,
            PossibleFailure,
            PossibleSuccess
        }
        public static void LogDetection(DetectionType detectionType, DateTime timestamp, IPAddress destAddress, ushort destPort)
        {
            string d;
            switch(detectionType)
            {
                case DetectionType.KnownFailure:
                    d = "f";
                    break;
                case DetectionType.PossibleFailure:
                    d = "pf";
                    break;
                case DetectionType.PossibleSuccess:
                    d = "ps";
                    break;
                // Unreachable for defined values; an integer cast outside the enum is reported as
                // "ps".
                default:
                    d = "ps";
                    break;
            }
            
            // Not passed through Encode, so the fields stay readable, e.g. a possible failure
            // gives "detection|pf|<ticks>|<address>|<port>".
            Log("detection", $"{d}|{timestamp.Ticks}|{destAddress}|{destPort}");
        }

        public static void SetHumanMode(){
            _human = true;
            // Logged before _filename is set, so this line reaches the console only.
            LogApplication("No parent PID argument detected, assuming standalone; engaging human mode for readable log messages");
            DateTime now = DateTime.Now;
            // A relative name, so each run creates its own file in the current working directory.
            _filename = $"z-{now:yyyy-MM-dd_HH-mm-ss}.txt";
            LogApplication("Logging to " + _filename);
        }
    }
}
