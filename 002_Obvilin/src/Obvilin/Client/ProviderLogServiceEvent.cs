using System;

namespace Obvilin.Client
{
    /// <summary>
    /// ProviderLogServiceEvent
    /// </summary>
    [Serializable]
    public sealed class ProviderLogServiceEvent : ServiceEvent
    {
        #region Private Fields

        /// <summary>
        /// Assigned once in the constructor and never changed, so each instance keeps one ID for
        /// its whole life.
        /// </summary>
        private string _eventID;

        private readonly string _log;

        private readonly bool _important;

        private readonly string _providerName;               

        #endregion // Private Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the ProviderLogServiceEvent class.
        /// </summary>
        public ProviderLogServiceEvent(string providerName, string log, bool important)
        {
            // Values are stored as given; null provider names or log text are not rejected here.
            this._providerName   = providerName;
            this._log            = log;
            this._important      = important;

            // A fresh short GUID per instance, so two events with the same provider and text still
            // get distinct IDs.
            this._eventID = GuidHelper.CreateShortGuid();
        }

        #endregion // Constructors

        #region Properties

        /// <summary>
        /// Event ID
        /// </summary>
        public override string EventID
        {
            get
            {
                return this._eventID;
            }
        }
            
        /// <summary>
        /// Event type of service
        /// </summary>
        public override string ServiceEventType
        {
            get
            {
                // The type string comes from the resolver by a fixed key; consumers match on this
                // value, so the key must stay distinct from the other event classes.
                return StringResolver.GetString(2036217974);
            }
        }   

        /// <summary>
        /// Name of provider
        /// </summary>
        public string ProviderName
        {
            get
            {
                return this._providerName;
            }
        }
            
        /// <summary>
        /// Whether messages are important
        /// </summary>
        public bool Important
        {
            get
            {
                return this._important;
            }
        }

        /// <summary>
        /// Messages that need to be logged
        /// </summary>
        public string Log
        {
            get
            {
                return this._log;
            }
        }

        #endregion Properties
    }
}
