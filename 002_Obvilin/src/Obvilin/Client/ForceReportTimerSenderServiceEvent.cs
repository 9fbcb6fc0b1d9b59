/*
 * A payload-free serializable service event with a fixed resolved type string. Each instance gets
 * a fresh short GUID as its event ID in the constructor.
 */
using System;

namespace Obvilin.Client
{
    [Serializable]
    public class ForceReportTimerSenderServiceEvent : ServiceEvent
    {
        private string _eventID;

        public ForceReportTimerSenderServiceEvent()
        {
            _eventID = GuidHelper.CreateShortGuid();
        }

        public override string EventID
        {
            get { return _eventID; }
        }

        public override string ServiceEventType
        {
            get { return StringResolver.GetString(2036243349); }
        }
    }
}
