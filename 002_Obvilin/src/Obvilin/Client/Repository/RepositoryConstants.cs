namespace Obvilin.Client.Repository
{
    internal static class WhitelistConstants
    {
        /// <summary>
        /// The service-event type announcing a change of the whitelist table.
        /// </summary>
        public const string WhitelistDatabaseChangeServiceEventType = ServiceEventTypes.DatabaseChangeWhitelist;
    }

    internal static class StringLocalizations
    {
        public const string scfhParameterRepositoryFactory = "repositoryFactory";
    }
}
