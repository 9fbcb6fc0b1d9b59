using System;

namespace Obvilin.Client
{
    public partial class BlacklistRecommendationsChangedServiceEvent
    {
        /// <summary>
        /// The event type: the recommendations of one blacklist provider changed.
        /// </summary>
        public const string TYPE = ServiceEventTypes.BlacklistRecommendationsChanged;
    }

    /// <summary>
    /// The combined recommendations of all blacklist providers changed; every provider's list is
    /// then to be read again.
    /// </summary>
    [Serializable]
    public class BlacklistCombinedRecommendationsChangedServiceEvent : ServiceEvent
    {
        public const string TYPE = "BlacklistCombinedRecommendationsChanged";

        private readonly string _eventID = GuidHelper.CreateShortGuid();

        public override string EventID { get { return _eventID; } }

        public override string ServiceEventType { get { return TYPE; } }
    }
}
