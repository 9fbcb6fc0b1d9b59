/*
 * Registers Kestrel listeners for one IPv4 and one IPv6 address on the same port, so a server can
 * accept both address families. Each address is validated first. On Linux, when both addresses are
 * wildcards and the procfs setting bindv6only reads "1", the IPv4 listener is skipped. A failed
 * Listen call is written to the console instead of thrown, so the other family is still attempted.
 * The options object is returned for chaining.
 */
using System;

internal static class KestrelListenExtensions
{
    public static Microsoft.AspNetCore.Server.Kestrel.Core.KestrelServerOptions ListenDualStack(
        this Microsoft.AspNetCore.Server.Kestrel.Core.KestrelServerOptions options,
        System.Net.IPAddress ipv4Addr,
        System.Net.IPAddress ipv6Addr,
        int port,
        Action<Microsoft.AspNetCore.Server.Kestrel.Core.ListenOptions> configure)
    {
        // Null addresses throw ArgumentNullException; an address of the wrong family throws
        // ArgumentException, whose message is just the parameter name.
        if (ipv4Addr == null) throw new ArgumentNullException(nameof(ipv4Addr));
        if (ipv6Addr == null) throw new ArgumentNullException(nameof(ipv6Addr));
        if (ipv4Addr.AddressFamily != System.Net.Sockets.AddressFamily.InterNetwork) throw new ArgumentException(nameof(ipv4Addr));
        if (ipv6Addr.AddressFamily != System.Net.Sockets.AddressFamily.InterNetworkV6) throw new ArgumentException(nameof(ipv6Addr));

        bool ignoreIpv4 = false;
        // The procfs check runs only when GitContext.IsLinux() is true and both addresses are the
        // wildcards, for example from ListenAnyIP.
        if (GitContext.IsLinux() && ipv6Addr.Equals(System.Net.IPAddress.IPv6Any) && ipv4Addr.Equals(System.Net.IPAddress.Any))
        {
            try
            {
                // Trimming turns file content such as "1\n" into "1", which sets ignoreIpv4.
                if (System.IO.File.ReadAllText("/proc/sys/net/ipv6/bindv6only").TrimEnd('\n').Trim() == "1")
                {
                    ignoreIpv4 = true;
                }
            }
            catch (Exception ee)
            {
                // If the file cannot be read, ignoreIpv4 stays false and both listeners are tried.
                System.Console.WriteLine($"Failed to check value of procfs file 'bindv6only' - {ee}");
            }
        }

        bool listenIpv4 = true;
        // Nothing below clears this flag, so IPv6 is always attempted.
        bool listenIpv6 = true;

        if (ignoreIpv4)
        {
            listenIpv4 = false;
        }

        if (listenIpv4)
        {
            try
            {
                // Catching here lets the IPv6 attempt still run if the IPv4 listen fails.
                options.Listen(ipv4Addr, port, configure);
            }
            catch (Exception e)
            {
                System.Console.WriteLine($"Failed to listen on '{ipv4Addr}:{port}'. Failed to create Socket probably because IPv4 is not supported (error={e})");
            }
        }

        if (listenIpv6)
        {
            try
            {
                options.Listen(ipv6Addr, port, configure);
            }
            catch (Exception e)
            {
                System.Console.WriteLine($"Failed to listen on '{ipv6Addr}:{port}'. Failed to create Socket probably because IPv6 is not supported (error={e})");
            }
        }

        return options;
    }
    public static Microsoft.AspNetCore.Server.Kestrel.Core.KestrelServerOptions ListenAnyIP(
        this Microsoft.AspNetCore.Server.Kestrel.Core.KestrelServerOptions options,
        int port,
        Action<Microsoft.AspNetCore.Server.Kestrel.Core.ListenOptions> configure)
    {
        return ListenDualStack(options, System.Net.IPAddress.Any, System.Net.IPAddress.IPv6Any, port, configure);
    }
}
