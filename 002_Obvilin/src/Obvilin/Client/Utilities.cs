using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Reflection;

namespace Obvilin.Client.Core
{
    internal static class Utilities
    {
        private static readonly string _programDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

        /// <summary>
        /// The full path of a file in the program's own directory.
        /// </summary>
        public static string GetFullPathToFileNextToProgram(string fileName)
        {
            return Path.Combine(_programDirectory, fileName);
        }

        /// <summary>
        /// The host name with the machine's DNS domain, when it has one ("host.example.local").
        /// </summary>
        public static string GetLocalhostFQDN()
        {
            var properties = IPGlobalProperties.GetIPGlobalProperties();
            string hostName = Dns.GetHostName();
            if (string.IsNullOrEmpty(properties.DomainName) || hostName.EndsWith("." + properties.DomainName, StringComparison.OrdinalIgnoreCase))
                return hostName;
            return hostName + "." + properties.DomainName;
        }

        /// <summary>
        /// The size in bytes of the local database files (SQL Server Compact .sdf) next to the program.
        /// </summary>
        public static long GetDbSize()
        {
            return new DirectoryInfo(_programDirectory).GetFiles("*.sdf").Sum(f => f.Length);
        }
    }
}
