/*
 * Serializable event carrying the result of one round-trip time measurement, namely its duration
 * and the moment it completed, both supplied by the caller and fixed at construction. Each
 * instance also receives a newly generated short GUID as its ID, and its type string comes from
 * StringResolver. Values are read through methods rather than properties.
 */
using System;
using System.Text;

namespace Obvilin.Client
{
    /// <summary>
    /// RemoteStatusRTTResultsServiceEvent
    /// </summary>
    [Serializable]
    public sealed class RemoteStatusRTTResultsServiceEvent : ServiceEvent
    {
        #region Private Fields

        private string _eventID;

        private readonly DateTime _completedTimestamp;

        private readonly TimeSpan _roundTripTimeDuration;
 
        #endregion // Private Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the RemoteStatusRTTResultsServiceEvent class.
        /// </summary>
        public RemoteStatusRTTResultsServiceEvent(TimeSpan roundTripTimeDuration, DateTime completedTimestamp)
        {
            // Both values are stored as given: the timestamp is not converted to UTC and the
            // duration is not range-checked.
            this._completedTimestamp = completedTimestamp;
            this._roundTripTimeDuration = roundTripTimeDuration;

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
                return StringResolver.GetString(2036214018);
            }
        }

        #endregion // Properties

        #region Methods

        /// <summary>
        /// Returns the duration exactly as passed in, including a zero or negative TimeSpan.
        /// </summary>
        public TimeSpan RoundTripTimeDuration()
        {
            return this._roundTripTimeDuration;
        }

        public DateTime CompletedTimestamp()
        {
            return this._completedTimestamp;
        }

        #endregion Methods
    }
}
