/*
 * Traces the route to an address by pinging it with a time-to-live that rises by one per hop,
 * running on a long-running task. Each hop adds "address => hostname" when reverse DNS yields a
 * name, the bare address when it does not, or "Timeout" when a failed reply carries no address.
 * GetHostList recurses with the next TTL until one of these happens: a successful reply, a reply
 * from thisIp, the TTL passing maximumHops, or no reply at all after the retries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading.Tasks;
using Obvilin.ClientCommon;

internal sealed class TraceRouteProbe
{
    /// <summary>
    /// Better wrapper for the ping
    /// https://msdn.microsoft.com/en-us/library/system.net.networkinformation.ping%28v=vs.110%29.aspx
    /// https://msdn.microsoft.com/en-us/library/system.net.networkinformation.pingreply%28v=vs.110%29.aspx
    /// </summary>
    /// <returns>A list of the ip addresses of the network.</returns>
    public static Task<IEnumerable<string>> TraceRouteAsync(string ipAddress, string thisIp)
    {
        // Starts at TTL 1 with a limit of 20. The limit is checked only after a probe, so TTL 21
        // is still sent and up to 21 hops can be listed.
        return GetIpAndHostList(ipAddress, 1, 20, thisIp);
    }

    private static Task<IEnumerable<string>> GetIpAndHostList(string ipAddress, int timeToLive, int maximumHops, string thisIp)
    {
        return Task.Factory.StartNew(
                () => GetHostList(ipAddress, timeToLive, maximumHops, thisIp),
                TaskCreationOptions.LongRunning);
    }

    private static IEnumerable<string> GetHostList(string ipAddress, int timeToLive, int maximumHops, string thisIp)
    {
        Ping ping = new Ping();

        var options = new PingOptions(timeToLive, true);
        int timeout = 5000;
        byte[] buffer = Encoding.ASCII.GetBytes("Route probe payload");
        PingReply reply = null;
        List<string> ipHostList = new List<string>();

        // Only exceptions cause a retry. Any reply, including a timeout status, ends the loop, and
        // four exceptions leave reply null, which ends the trace.
        for (int i = 0; i < 4; i++)
        {
            try
            {
                //Sends a ping message to a specified computer and receives messages sent back from the target computer.
                reply = ping.Send(ipAddress, timeout, buffer, options);
                break;
            }
            catch (Exception e)
            {
                wLog2.Log(string.Format(@"Error: {0} could not be pinged => {1}", ipAddress, e), 0);
                continue;
            }
        }

        string hostName = string.Empty;

        if (reply != null && reply.Address != null)
        {
            try
            {
                var dns = Dns.GetHostEntry(reply.Address);
                if (dns != null && !string.IsNullOrWhiteSpace(dns.HostName))
                {
                    hostName = " => " + dns.HostName;
                }
            }
            catch
            {
            } // We don't care if it fails, just don't continue.

            var ipHost = reply.Address + hostName;
            ipHostList.Add(ipHost);
        }

        // A successful reply means the target was reached, so the list is returned without probing
        // further. A failed reply that carries an address is an intermediate router reporting the
        // expired TTL.
        if (reply != null && reply.Status != IPStatus.Success)
        {
            if (reply.Address != null)
            {
                // Compares the reply's address text with thisIp as plain strings.
                if (reply.Address.ToString() == thisIp)
                {
                    // The reply came from the given address, stop here.
                    return ipHostList;
                }
            }
            else
            {
                ipHostList.Add("Timeout");
            }

            // Our maximum hop is finished
            if (timeToLive > maximumHops)
            {
                return ipHostList;
            }

            IEnumerable<string> list = null;
            // Each hop's entries are appended after this hop's, keeping the list in hop order.
            list = GetHostList(ipAddress, timeToLive + 1, maximumHops, thisIp);
            ipHostList.AddRange(list);
        }

        return ipHostList;
    }
}
