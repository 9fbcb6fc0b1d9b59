namespace Obvilin.Client
{
    using System;
    using System.Collections.ObjectModel;
    using System.Net;

    public enum DetectorExtraFieldType
    {
        Boolean,
        String,
        Integer,
        DateTimeUTC,
        MultipleString,
        MultipleInteger,
        Double,
        // the names 002's matching store uses for the same types
        Int32 = Integer,
        MultiString = MultipleString,
        MultiInt = MultipleInteger
    }

    /// <summary>
    /// Reads the extra fields of a detector rule or observation; a field reads as null until set.
    /// </summary>
    public interface IDetectorExtraDataBagRead
    {
        ReadOnlyCollection<DetectorExtraFieldInfo> BaseFields { get; }
        DetectorExtraFieldInfo GetFieldInfo(string name);
        bool? this[DetectorExtraBooleanFieldInfo field] { get; }
        string this[DetectorExtraStringFieldInfo field] { get; }
        long? this[DetectorExtraIntegerFieldInfo field] { get; }
        DateTime? this[DetectorExtraDateTimeUTCFieldInfo field] { get; }
        string[] this[DetectorExtraMultipleStringFieldInfo field] { get; }
        long[] this[DetectorExtraMultipleIntegerFieldInfo field] { get; }
    }

    public interface IDetectorExtraDataBag : IDetectorExtraDataBagRead
    {
        new bool? this[DetectorExtraBooleanFieldInfo field] { get; set; }
        new string this[DetectorExtraStringFieldInfo field] { get; set; }
        new long? this[DetectorExtraIntegerFieldInfo field] { get; set; }
        new DateTime? this[DetectorExtraDateTimeUTCFieldInfo field] { get; set; }
        new string[] this[DetectorExtraMultipleStringFieldInfo field] { get; set; }
        new long[] this[DetectorExtraMultipleIntegerFieldInfo field] { get; set; }
    }

    /// <summary>
    /// A detector rule as the engine stores it: the common settings and the detector's criteria.
    /// </summary>
    public interface IDetectorRule
    {
        string ObservationType { get; }
        string Name { get; }
        int Priority { get; }
        bool IsEnabled { get; }
        TimeSpan TriggerWindow { get; }
        int OccurrencesCount { get; }
        TimeSpan LockoutDuration { get; }
        IDetectorExtraDataBag Criteria { get; }
    }

    /// <summary>
    /// An observation as the engine stores it: the common values and the detector's extra fields.
    /// </summary>
    public interface IDetectorObservation
    {
        string ObservationType { get; }
        IPAddress SourceIPAddress { get; }
        DateTime UTCTimestamp { get; }
        bool IsSuccess { get; }
        string UserName { get; }
        IDetectorExtraDataBag ExtraInfo { get; }
    }

    /// <summary>
    /// Field for a string value, with an optional converter to readable text.
    /// </summary>
    [Serializable]
    public class DetectorExtraStringFieldInfo : DetectorExtraFieldInfo
    {
        private readonly string _name;
        private readonly string _displayName;
        private readonly Func<string, string> _readableTextConverter;

        internal DetectorExtraStringFieldInfo(string name, string displayName, Func<string, string> readableTextConverter)
        {
            _name = name;
            _displayName = displayName;
            _readableTextConverter = readableTextConverter;
        }

        public override DetectorExtraFieldType Type { get { return DetectorExtraFieldType.String; } }

        public override string DisplayName { get { return _displayName; } }

        public override string Name { get { return _name; } }

        public Func<string, string> ReadableTextConverter { get { return _readableTextConverter; } }
    }
}
