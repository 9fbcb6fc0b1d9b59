/*
 * Holds the settings of one detector rule: observation type, name, priority, enabled flag, trigger
 * window, required occurrence count, lockout duration and extra criteria fields. Every field is
 * readonly and set once in the constructor, so an instance does not change after creation. The
 * Serializable attribute lets binary serialization carry it.
 */
using System;
using System.Collections.Generic;

namespace Obvilin.Client
{
    [Serializable]
    public class DetectorRule : IDetectorRule
    {
        readonly string _observationType;
        readonly string _name;
        readonly int _priority;
        readonly bool _isEnabled;
        readonly TimeSpan _triggerWindow;
        readonly int _occurrencesCount;
        readonly TimeSpan _lockoutDuration;
        readonly IDetectorExtraDataBag _criteria;

        /// <summary>
        /// Values are stored as given, with no range or null checks; the rule fields are wrapped in
        /// a new DetectorExtraDataBag, which Criteria exposes.
        /// </summary>
        public DetectorRule(string name, int priority, bool isEnabled, TimeSpan triggerWindow, int occurrencesCount, TimeSpan lockoutDuration, string observationType, IEnumerable<DetectorExtraFieldInfo> ruleFields)
        {
            _observationType = observationType;
            _name = name;
            _priority = priority;
            _isEnabled = isEnabled;
            _triggerWindow = triggerWindow;
            _occurrencesCount = occurrencesCount;
            _lockoutDuration = lockoutDuration;
            _criteria = new DetectorExtraDataBag(ruleFields);
        }

        #region IDetectorRule Members

        public string ObservationType { get { return _observationType; } }
        public string Name { get { return _name; } }
        public int Priority { get { return _priority; } }
        public bool IsEnabled { get { return _isEnabled; } }
        public TimeSpan TriggerWindow { get { return _triggerWindow; } }
        public int OccurrencesCount { get { return _occurrencesCount; } }
        public TimeSpan LockoutDuration { get { return _lockoutDuration; } }
        public IDetectorExtraDataBag Criteria { get { return _criteria; } }

        #endregion
    }
}
