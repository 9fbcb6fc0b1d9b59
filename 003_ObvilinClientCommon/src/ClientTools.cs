namespace Obvilin.ClientCommon
{
    using Obvilin.Client.Wpf;

    internal static class ClientTools
    {
        private static readonly UIStringsHelper _strings = new UIStringsHelper("GeneralStrings", typeof(ClientTools).Assembly);

        /// <summary>
        /// The localized text of key, or the key itself when no resource holds it.
        /// </summary>
        public static string Loc(string key)
        {
            return _strings.LocalizedString(key);
        }
    }
}
