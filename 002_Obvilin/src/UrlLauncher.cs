/*
 * Opens web pages in the system handler and reports whether the launch succeeded. The public entry
 * points build or validate a URL and pass it to ShowURL. Once AppStatus is initialized and the
 * URL's scheme matches a resolved string, ShowURL shows a modal open-or-copy window; otherwise it
 * launches directly through ShowURLOrAlert. RegisterWebHelpers hands OpenUrlFromWeb to
 * WebCoreHelpers as a callback.
 */
using System;
using System.Windows;
using Obvilin.Client.LocalDatabase;

internal static class UrlLauncher
{
    public static bool OpenLicensePage(License license)
    {
        string url = StringResolver.GetString(2036244194);
        string clientLicenseNumberQuery = url;

        // Without a license number the bare page URL is opened. With one, for example ABC, the URL
        // becomes url?LicenseNumber=ABC, with the number appended as is.
        if ((license != null) && (license.LicenseNumber != null))
        {
            clientLicenseNumberQuery = url + "?LicenseNumber=" + license.LicenseNumber;
        }

        bool success = ShowURL(clientLicenseNumberQuery, false);

        return success;
    }

    public static bool OpenHomePage()
    {
        string url = StringResolver.GetString(2036244260);

        bool success = ShowURL(url, false);

        return success;
    }

    public static void RegisterWebHelpers()
    {
        Obvilin.ClientCommon.Core.WebCoreHelpers.SetWebHelpers(new Func<string, bool, bool>(OpenUrlFromWeb));
    }

    public static bool OpenUrlFromWeb(string url, bool showCopyOption)
    {
        Uri uri;
        // Rejects relative URLs and any scheme other than http or https, compared
        // case-insensitively, and returns false without opening anything.
        if (!Uri.TryCreate(url, UriKind.Absolute, out uri)
            || !(string.Equals(uri.Scheme, Uri.UriSchemeHttp, StringComparison.OrdinalIgnoreCase)
                || string.Equals(uri.Scheme, Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase)))
        {
            return false;
        }

        bool result = ShowURL(url, showCopyOption);

        return result;
    }

    static bool ShowURLOrAlert(string url, bool showCopyOption)
    {
        bool success = false;
        try
        {
            System.Diagnostics.Process.Start(url);
            success = true;
        }
        catch
        {
            // When showCopyOption is set, a failed launch returns false silently; otherwise a
            // warning box shows the URL.
            if (!showCopyOption)
            {
                MessageBox.Show(StringResolver.GetString(2036244292) + url + StringResolver.GetString(2036244326), StringResolver.GetString(2036244429), MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }
        return success;
    }

    static bool ShowURL(string url, bool showCopyOption)
    {
        if (AppStatus.IsInitialized())
        {
            Uri uri;
            if (Uri.TryCreate(url, UriKind.Absolute, out uri)
                && string.Equals(uri.Scheme, StringResolver.GetString(2036256160), StringComparison.InvariantCultureIgnoreCase))
            {
                // Stays false unless the window's open action runs, so choosing copy or closing
                // the dialog makes ShowURL return false.
                bool opened = false;
                var popupWindow = new Obvilin.ClientCommon.WPF.OpenOrCopyURLWindow();

                popupWindow.SetParameters(
                    url,
                    (parameter) => { opened = ShowURLOrAlert(url, showCopyOption); },
                    (parameter) => { System.Windows.Clipboard.SetText(url); });

                // ShowDialog blocks until the window closes, so opened holds its final value when
                // it is returned.
                popupWindow.ShowDialog();
                return opened;
            }
        }

        return ShowURLOrAlert(url, showCopyOption);
    }
}
