using System;
using System.Net;

namespace Obvilin.Client.Repository
{
    /// <summary>
    /// A detector observation rebuilt from storage. Its extra-data bag holds the given fields,
    /// empty until the caller fills them.
    /// </summary>
    public class DetectorObservation : IDetectorObservation
    {
        private readonly IPAddress _sourceIPAddress;
        private readonly DateTime _utcTimestamp;
        private readonly bool _isSuccess;
        private readonly string _userName;
        private readonly string _observationType;
        private readonly DetectorExtraDataBag _extraInfo;

        public DetectorObservation(IPAddress sourceIPAddress, DateTime utcTimestamp, bool isSuccess, string userName, string observationType, DetectorExtraFieldInfo[] fields)
        {
            _sourceIPAddress = sourceIPAddress;
            _utcTimestamp = utcTimestamp;
            _isSuccess = isSuccess;
            _userName = userName;
            _observationType = observationType;
            _extraInfo = new DetectorExtraDataBag(fields);
        }

        public string ObservationType { get { return _observationType; } }
        public IPAddress SourceIPAddress { get { return _sourceIPAddress; } }
        public DateTime UTCTimestamp { get { return _utcTimestamp; } }
        public bool IsSuccess { get { return _isSuccess; } }
        public string UserName { get { return _userName; } }
        public IDetectorExtraDataBag ExtraInfo { get { return _extraInfo; } }
    }
}
