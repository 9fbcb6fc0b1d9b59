/*
 * Performs a traceroute with ICMP echo requests of rising TTL, run on a long-running task. Each
 * hop is probed once, recursively, starting at TTL 1, and adds an "address" or
 * "address#reverse-dns-name" string, or "*" when the reply has no address. Recursion ends when a
 * hop's address text equals findAddress, when no reply was obtained, when the status is Unknown,
 * or once the TTL passes the limit. With the limit of 20, that means at most 21 probes.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using Obvilin.ClientCommon;
using System.Net.NetworkInformation;
using System.Net;
using System.ServiceModel.Dispatcher;

namespace Obvilin.Client.Core
{
    class TraceRoute
    {
        private const string Data = "aaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaa";

        public static Task<IEnumerable<string>> GetTraceRouteAsync(string traceHostNameOrAddress, string findAddress)
        {
            return GetTraceRouteAsync(traceHostNameOrAddress, 1, 20, findAddress);
        }

        static private Task<IEnumerable<string>> GetTraceRouteAsync(string traceHostNameOrAddress, int ttl, int maxTtl, string findAddress)
        {
            return Task<IEnumerable<string>>.Factory.StartNew(
                () => InnerGetTraceRoute(traceHostNameOrAddress, ttl, maxTtl, findAddress), TaskCreationOptions.LongRunning);
        }

        private static IEnumerable<string> InnerGetTraceRoute(string traceHostNameOrAddress, int ttl, int maxTtl, string findAddress)
        {
            var ping = new Ping();

            const int timeout = 5000;

            // The true argument sets the don't-fragment flag on each probe.
            var options = new PingOptions(ttl, true);
            var buffer = Encoding.ASCII.GetBytes(Data);

            PingReply reply = null;
            var retList = new List<string>();

            int i = 0;
            // A Send that throws is retried: i runs from 0 to 3, giving at most four attempts of
            // up to 5000 ms each. Any reply, whatever its status, ends the loop.
            do
            {
                try
                {
                    reply = ping.Send(traceHostNameOrAddress, timeout, buffer, options);
                    break;
                }
                catch (Exception ex)
                {
                    wLog2.Log($"Exception when pinging {traceHostNameOrAddress}: {ex}", wLog2.LogLevel.DEBUG);
                }
            } while (i++ < 3);

            string reverseDNS = "";
            if (reply != null && reply.Address != null)
            {
                IPHostEntry reverseDNSLookup = null;
                // Reverse lookup failures are ignored and leave the bare address.
                try {
                    reverseDNSLookup = Dns.GetHostEntry(reply.Address);
                    if (reverseDNSLookup != null && !string.IsNullOrWhiteSpace(reverseDNSLookup.HostName))
                    {
                        reverseDNS = "#" + reverseDNSLookup.HostName;
                    }
                }
                catch { }
                var retValue = $"{reply.Address}{reverseDNS}";
                retList.Add(retValue);
            }

            // A reply whose status is not Unknown, such as TimedOut, TtlExpired or Success, moves
            // on to the next hop unless its address matched.
            if (reply != null && reply.Status != IPStatus.Unknown)
            {
                if (reply.Address != null)
                {
                    if (reply.Address.ToString() == findAddress)
                    {
                        return retList;
                    }
                }
                else
                {
                    retList.Add("*");
                }

                if (ttl > maxTtl) return retList;
                IEnumerable<string> tmpList = null;
                tmpList = InnerGetTraceRoute(traceHostNameOrAddress, ttl + 1, maxTtl, findAddress);
                retList.AddRange(tmpList);

            }
            return retList;
        }




    }
}
