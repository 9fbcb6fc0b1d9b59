namespace Obvilin.ClientCommon
{
    /// <summary>
    /// Translates a text of the client; no translation ships, so each text is given back as it is.
    /// </summary>
    internal static class Translator
    {
        public static string T(string text)
        {
            return text;
        }
    }
}
