using System;
using System.Diagnostics;

public static class ExternalLauncher
{
    /// <summary>
    /// Must be set through SetFallbackHandler before TryOpenUrl is called with fireAndForget false.
    /// </summary>
    private static Action<string> onLaunchFailed = null!;

    public static void SetFallbackHandler(Action<string> action)
    {
        onLaunchFailed = action;
    }

    public static bool TryOpenUrl(string uri, bool fireAndForget)
    {
        var success = false;

        try
        {
            // UseShellExecute lets the shell open the URI with its default handler.
            Process.Start(new ProcessStartInfo(uri) { UseShellExecute = true, Verb = "open" });
            success = true;
        }
        catch
        {
            // With fireAndForget the failure is silent; the result is still false.
            if (!fireAndForget)
                onLaunchFailed.Invoke(uri);
        }

        return success;
    }
}
