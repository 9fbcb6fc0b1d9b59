/*
 * Reports whether the WebView2 runtime can be found. It probes once and caches the answer for the
 * rest of the process.
 */
using System;

internal static class WebView2Availability
{
    /// <summary>
    /// Lazy defers the probe until the first IsAvailable call, and later calls reuse its result.
    /// </summary>
    private static readonly Lazy<bool> _isWebView2Supported = new Lazy<bool>(() => FetchIsWebView2Supported());

    public static bool IsAvailable() =>
        _isWebView2Supported.Value;

    private static bool FetchIsWebView2Supported()
    {
        try
        {
            // Only the thrown exception matters here; the version string is discarded.
            _ = Microsoft.Web.WebView2.Core.CoreWebView2Environment.GetAvailableBrowserVersionString();

            return true;
        }
        catch (Microsoft.Web.WebView2.Core.WebView2RuntimeNotFoundException)
        {
        }

        return false;
    }
}
