using System.Text;

/// <summary>
/// The text encoding the service writes and hashes with: UTF-8 without a byte order mark.
/// </summary>
internal static class TextEncodings
{
    private static readonly Encoding utf8 = new UTF8Encoding(false);

    public static Encoding Utf8() => utf8;

    public static Encoding GetUtf8() => utf8;

    public static Encoding GetDefault() => utf8;

    public static Encoding GetEncoding() => utf8;
}
