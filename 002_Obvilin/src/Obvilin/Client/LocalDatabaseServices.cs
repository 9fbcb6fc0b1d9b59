using System;
using System.Collections.Generic;
using Obvilin.ClientCommon;

using Newtonsoft.Json.Linq;
using System.Security.Cryptography.X509Certificates;
using Obvilin.Client.LocalDatabase;
using Obvilin.Client.LocalDatabase.Mapping;

namespace Obvilin.Client
{
    /// <summary>
    /// Use this event to carry log information from the service application memory.
    /// (This is publish only.)
    /// </summary>
    [Serializable]
    public class LogServiceEvent : ServiceEvent
    {
        readonly string _logString;
        string _eventID;

        /// <summary>
        /// A null text is rejected, so LogString is never null.
        /// </summary>
        public LogServiceEvent(string logString)
        {
            if (logString == null) throw new ArgumentNullException("logString");
            _logString = logString;
            // Each instance gets a new ID, so two events with the same text are still told apart.
            _eventID = GuidHelper.CreateShortGuid();
        }

        public string LogString
        {
            get
            {
                return _logString;
            }
        }
        public override string EventID
        {
            get
            {
                return _eventID;
            }
        }
        /// <summary>
        /// Fixed for the class, unlike EventID, which differs per instance.
        /// </summary>
        public override string ServiceEventType
        {
            get
            {
                return "Log";
            }
        }

    }


    /// <summary>
    /// Use this event to notify a listener that some detector is online or offline in matching mode.
    /// (This is publish only.)
    /// </summary>
    [Serializable]
    public class MatchingPhaseChangedServiceEvent : ServiceEvent
    {
        readonly Dictionary<string, MatchingPhase> _perDetectorMatchingPhaseInfo;
        string _eventID;

        /// <summary>
        /// Null is accepted. The dictionary is stored, not copied, so later changes by the caller
        /// show through PerDetectorMatchingPhaseInfo.
        /// </summary>
        public MatchingPhaseChangedServiceEvent(Dictionary<string, MatchingPhase> perDetectorMatchingPhaseInfo)
        {
            _perDetectorMatchingPhaseInfo = perDetectorMatchingPhaseInfo;
            _eventID = GuidHelper.CreateShortGuid();
        }

        public Dictionary<string, MatchingPhase> PerDetectorMatchingPhaseInfo
        {
            get
            {
                return _perDetectorMatchingPhaseInfo;
            }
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
            get
            {
                return "MatchingPhaseChanged";
            }
        }
    }

    /// <summary>
    /// Use this event to notify listeners that some notification didn't go through
    /// *and* that you want them to ask the service for what the detector matching phases are right now.
    /// (This is send and forget.)
    /// </summary>
    [Serializable]
    public class MatchingPhaseInquiryServiceEvent : DatabaseChangeServiceEvent
    {
        /// <summary>
        /// Carries no data beyond its type name, which is passed to the base class.
        /// </summary>
        public MatchingPhaseInquiryServiceEvent() : base("MatchingPhaseInquiry")
        {

        }
    }

}
