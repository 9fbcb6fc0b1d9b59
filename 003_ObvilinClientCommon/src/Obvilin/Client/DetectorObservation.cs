using System;
using System.Collections.Generic;
using System.Net;

namespace Obvilin.Client
{
    /// <summary>
    /// An observation as the engine stores it, with the detector's extra fields in its own bag.
    /// </summary>
    [Serializable]
    public class DetectorObservation : IDetectorObservation
    {
        readonly string _observationType;
        readonly IPAddress _sourceIPAddress;
        readonly DateTime _utcTimestamp;
        readonly bool _isSuccess;
        readonly string _userName;
        readonly IDetectorExtraDataBag _extraInfo;

        public DetectorObservation(IPAddress sourceIPAddress, DateTime utcTimestamp, bool isSuccess, string userName, string observationType, IEnumerable<DetectorExtraFieldInfo> observationFields)
        {
            _sourceIPAddress = sourceIPAddress;
            _utcTimestamp = utcTimestamp;
            _isSuccess = isSuccess;
            _userName = userName;
            _observationType = observationType;
            _extraInfo = new DetectorExtraDataBag(observationFields);
        }

        public string ObservationType { get { return _observationType; } }
        public IPAddress SourceIPAddress { get { return _sourceIPAddress; } }
        public DateTime UTCTimestamp { get { return _utcTimestamp; } }
        public bool IsSuccess { get { return _isSuccess; } }
        public string UserName { get { return _userName; } }
        public IDetectorExtraDataBag ExtraInfo { get { return _extraInfo; } }
    }
}
