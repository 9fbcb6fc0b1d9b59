namespace Obvilin.Common
{
    internal static class Constants
    {
        /// <summary>
        /// The program's version (the assembly version, as the service's start and stop mails give it).
        /// </summary>
        public static readonly string OBVILIN_VERSION = typeof(Constants).Assembly.GetName().Version.ToString();
    }
}
