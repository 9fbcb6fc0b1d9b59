/*
 * Defines a serializable service event whose type string comes from the caller, plus a generic
 * subclass that also carries one payload object of type T. Each instance gets a short GUID as its
 * event ID when it is constructed.
 */
using System;
using System.Text;

namespace Obvilin.Client
{
    [Serializable]
    public class DatabaseChangeServiceEvent : ServiceEvent
    {
        private readonly string _type;
        private string _eventID;

        public DatabaseChangeServiceEvent(string type)
        {
            // A null type is rejected here, and the readonly field is set only in this
            // constructor, so ServiceEventType never returns null.
            if (type == null) throw new ArgumentNullException(StringResolver.GetString(2036242464));
            _type = type;
            _eventID = GuidHelper.CreateShortGuid();
        }

        public override string EventID
        {
            get { return _eventID; }
        }

        public override string ServiceEventType
        {
            get { return _type; }
        }
    }

    [Serializable]
    public class DatabaseChangeServiceEventInfo<T> : DatabaseChangeServiceEvent
    {
        private T _object;

        public DatabaseChangeServiceEventInfo(string type, T obj) : base(type)
        {
            _object = obj;
        }

        public T Info
        {
            get
            {
                return _object;
            }
        }
    }
}
