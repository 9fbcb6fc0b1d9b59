using System;

namespace Obvilin.Client
{
    /// <summary>
    /// RemoteStatusCheckRelayActiveServiceEvent
    /// </summary>
    [Serializable]
    public sealed class RemoteStatusCheckRelayActiveServiceEvent : ServiceEvent
    {
        #region Private Fields

        /// <summary>
        /// Holds a short GUID made at construction; the event carries no other data.
        /// </summary>
        string _eventID;
 
        #endregion // Private Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the RemoteStatusCheckRelayActiveServiceEvent class.
        /// </summary>
        public RemoteStatusCheckRelayActiveServiceEvent()
        {
            // With no payload, this ID is the only thing that separates one check event from
            // another.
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
                // The resolver key must stay unique among the event classes, since the type string
                // identifies the event.
                return StringResolver.GetString(2036213518);
            }
        }    

        #endregion Properties
    }
}
