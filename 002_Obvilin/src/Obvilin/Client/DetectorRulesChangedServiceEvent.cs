/*
 * Signals that the rules for a named detector changed. It also offers a static check that a
 * detector can run over a batch of service events to decide whether those events concern it.
 */
using System;

namespace Obvilin.Client
{
    [Serializable]
    public class DetectorRulesChangedServiceEvent : ServiceEvent
    {
        private readonly string _detectorType;
        private string _eventID;

        public DetectorRulesChangedServiceEvent(string detectorType)
        {
            if (detectorType == null) throw new ArgumentNullException(StringResolver.GetString(2036242485));

            _detectorType = detectorType;
            _eventID = GuidHelper.CreateShortGuid();
        }

        public string DetectorType
        {
            get
            {
                return _detectorType;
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
                return StringResolver.GetString(2036242494);
            }
        }

        /// <summary>
        /// Scans the events in order and returns true at the first match. A match is a
        /// rules-changed event whose DetectorType equals detectorName, or any event of another
        /// class whose ServiceEventType equals either of two resolved strings. For example,
        /// rules-changed events for detectors B then A, checked for A, return true on the second
        /// event. An empty array returns false.
        /// </summary>
        public static bool IsChangeOfThisDetector(string detectorName, params ServiceEvent[] events)
        {
            bool isChangeOfThisDetector = false;
            foreach (ServiceEvent e in events)
            {
                if (e is DetectorRulesChangedServiceEvent)
                {
                    var evnt = (DetectorRulesChangedServiceEvent)e;
                    if (evnt.DetectorType == detectorName)
                    {
                        isChangeOfThisDetector = true;
                        break;
                    }
                }
                else if (e.ServiceEventType == StringResolver.GetString(2036259095) || e.ServiceEventType == StringResolver.GetString(2036242515))
                {
                    isChangeOfThisDetector = true;
                    break;
                }
            }
            return isChangeOfThisDetector;
        }
    }
}
