using System;

namespace Obvilin.Client
{
    /// <summary>
    /// RemoteStatusTriggerRTTServiceEvent
    /// </summary>
    [Serializable]
    public sealed class RemoteStatusTriggerRTTServiceEvent : ServiceEvent
    {
        #region Private Fields

        /// <summary>
        /// Assigned a short GUID at construction and never changed.
        /// </summary>
        string _eventID;
 
        #endregion // Private Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the RemoteStatusTriggerRTTServiceEvent class.
        /// </summary>
        public RemoteStatusTriggerRTTServiceEvent()
        {
            // The event has no payload, so each trigger is identified only by this ID.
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
                // The resolver key must stay distinct from the results event so the trigger and
                // its outcome can be told apart.
                return StringResolver.GetString(2036212359);
            }
        }    

        #endregion // Properties
    }
}
