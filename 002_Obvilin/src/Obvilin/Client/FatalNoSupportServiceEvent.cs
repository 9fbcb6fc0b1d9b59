/*
 * Carries two arrays of string/SupportResult pairs, one for unconfigured entries and one for
 * unavailable ones. They travel as a serializable service event with a fixed resolved type string
 * and a short GUID ID.
 */
using System;

namespace Obvilin.Client
{
    [Serializable]
    public class FatalNoSupportServiceEvent : ServiceEvent
    {
        private readonly Tuple<string, SupportResult>[] _unconfigured;
        private readonly Tuple<string, SupportResult>[] _unavailable;
        private string _eventID;

        /// <summary>
        /// Both arrays must be non-null, though either may be empty. The arrays are stored as
        /// given, so later changes the caller makes to them show through the Unconfigured and
        /// Unavailable properties.
        /// </summary>
        public FatalNoSupportServiceEvent(Tuple<string, SupportResult>[] unconfigured, Tuple<string, SupportResult>[] unavailable)
        {
            if (unconfigured == null) throw new ArgumentNullException(StringResolver.GetString(2036242818));
            if (unavailable == null) throw new ArgumentNullException(StringResolver.GetString(2036242839));

            _unconfigured = unconfigured;
            _unavailable = unavailable;
            _eventID = GuidHelper.CreateShortGuid();
        }

        public Tuple<string, SupportResult>[] Unavailable
        {
            get
            {
                return _unavailable;
            }
        }

        public Tuple<string, SupportResult>[] Unconfigured
        {
            get
            {
                return _unconfigured;
            }
        }

        public override string EventID
        {
            get { return _eventID; }
        }

        public override string ServiceEventType
        {
            get
            {
                return StringResolver.GetString(2036242840);
            }
        }
    }
}
