namespace Obvilin.Known
{
    /// <summary>
    /// So that both sides of a communication system are aware of
    /// producing log messages.
    /// </summary>
    internal static class LoggingFlags
    {
        public const string RelayCommunicationKey = "RelayCommunication";
        public const string EndpointConnectionKey = "EndpointConnection";
        public const string ConditionListCombinationsKey = "ConditionListCombinations";

        /// <summary>
        /// Lists every shared switch key so both sides can enumerate them; add new keys here as
        /// well as a constant.
        /// </summary>
        public static string[] AllFlags = new[]
        {
            RelayCommunicationKey,
            EndpointConnectionKey,
            ConditionListCombinationsKey
        };
    }
}
