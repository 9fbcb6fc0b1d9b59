using System;

namespace Obvilin.Client
{
    /// <summary>
    /// A service event consisting of the announcement by the service that it has sent a new support result to the server.
    /// </summary>
    [Serializable]
    public class SupportServiceEvent : ServiceEvent
    {
        private readonly SupportResult _supportResult;
        private readonly string _origin;
        private string _eventID;

        /// <summary>
        /// Creates a new instance.
        /// </summary>
        public SupportServiceEvent(string origin, SupportResult supportResult)
        {
            // Both arguments are required, so Origin and SupportResult never return null.
            if (supportResult == null) throw new ArgumentNullException("supportResult");
            if (origin == null) throw new ArgumentNullException("origin");
            _supportResult = supportResult;
            _origin = origin;
            // The ID is created once per instance and kept in a field, so every read of EventID
            // returns the same value, including after serialization.
            _eventID = GuidHelper.CreateShortGuid();
        }

        ///<summary>
        ///The name of the service.
        ///</summary>
        public string Origin
        {
            get { return _origin; }
        }

        ///<summary>
        ///Gets the support result.
        ///</summary>
        public SupportResult SupportResult
        {
            get { return _supportResult; }
        }

        public override string EventID
        {
            get
            {
                return _eventID;
            }
        }

        public override string ServiceEventType
        {
            // A fixed tag shared by every support event, unlike EventID, which is unique per
            // instance.
            get { return "support"; }
        }
    }
}
