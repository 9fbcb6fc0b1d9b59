/*
 * A serializable service event that carries no data beyond a fixed resolved type string and a
 * short GUID event ID, created once per instance.
 */
using System;
using System.Text;

namespace Obvilin.Client
{
    [Serializable]
    public class GoingDownServiceEvent : ServiceEvent
    {
        private string _eventID;

        public GoingDownServiceEvent()
            : base()
        {
            _eventID = GuidHelper.CreateShortGuid();
        }

        public override string EventID
        {
            get { return _eventID; }
        }

        public override string ServiceEventType
        {
            get { return StringResolver.GetString(2036237455); }
        }
    }
}
