/*
 * Serializable service event announcing a provider by name: the constructor stores the name and a
 * freshly generated short GUID as the event ID, and properties expose both read-only, while the
 * event type string is looked up through StringResolver on every read.
 */
using System;

namespace Obvilin.Client
{
    /// <summary>
    /// ProviderStartedServiceEvent
    /// </summary>
    [Serializable]
    public sealed class ProviderStartedServiceEvent : ServiceEvent
    {
        #region Private Fields

        private string _eventID;

        private readonly string _providerName;          

        #endregion // Private Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the ProviderStartedServiceEvent class.
        /// </summary>
        public ProviderStartedServiceEvent(string providerName)
        {
            this._providerName  = providerName;
            // A new ID is generated per instance, so two events for the same provider still carry
            // distinct IDs.
            this._eventID       = GuidHelper.CreateShortGuid();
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
                // Not cached; each get resolves the string again from this class's fixed key.
                return StringResolver.GetString(2036217984);
            }
        }    

        /// <summary>
        /// Service name
        /// </summary>
        public string ProviderName
        {
            get
            {
                return this._providerName;
            }
        }

        #endregion // Properties
    }
}
