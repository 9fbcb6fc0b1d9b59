/*
 * Process-wide parse and format hooks for IPAddress, defaulting to IPAddress.TryParse and
 * ToString, that SetConverters can swap for every caller at once.
 */
using System;
using System.Net;

public static class IpAddressConverter
{
    private static Func<string?, IPAddress?> parser =
        DefaultParse;

    private static Func<IPAddress?, string> formatter =
        DefaultFormat;

    private static IPAddress? DefaultParse(string? text)
    {
        // When parsing fails, TryParse leaves address null, so null or unparsable text yields null
        // instead of an exception.
        IPAddress.TryParse(text, out var address);
        return address;
    }

    /// <summary>
    /// A null address formats as an empty string.
    /// </summary>
    private static string DefaultFormat(IPAddress? address) =>
        address == null ? string.Empty : address.ToString();

    public static IPAddress? ParseAddress(string text) => parser(text);

    public static string FormatAddress(IPAddress address) => formatter(address);

    /// <summary>
    /// Replaces both delegates together; the change is static and applies to every later
    /// ParseAddress and FormatAddress call.
    /// </summary>
    public static void SetConverters(
        Func<string?, IPAddress?> parser,
        Func<IPAddress?, string> formatter)
    {
        IpAddressConverter.parser = parser;
        IpAddressConverter.formatter = formatter;
    }
}
