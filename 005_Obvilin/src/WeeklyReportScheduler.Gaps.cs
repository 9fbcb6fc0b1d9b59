using MimeKit;

internal sealed partial class WeeklyReportScheduler
{
    /// <summary>
    /// Parses a list of mail addresses; empty or blank text is an empty list.
    /// </summary>
    internal static bool TryParseAddressList(string text, out InternetAddressList addresses)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            addresses = new InternetAddressList();
            return true;
        }
        return InternetAddressList.TryParse(text, out addresses);
    }
}
