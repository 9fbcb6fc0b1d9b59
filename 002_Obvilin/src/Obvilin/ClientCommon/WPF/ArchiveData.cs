namespace Obvilin.ClientCommon.WPF
{
    using System;
    using System.Globalization;
    using System.Net;
    using System.Xml;
    using System.Xml.Linq;

    using Obvilin.ClientCommon.Core;

    /// <summary>
    /// One archived observation as an XML element: its type in the DO attribute, its UTC time in
    /// the PT attribute, and one child element per written field.
    /// </summary>
    public class ArchiveData
    {
        private const string TimestampFormat = "yyyy-MM-dd HH:mm:ss.fffffffZ";

        private readonly XElement _element;

        public ArchiveData(XElement element)
        {
            if (element == null) throw new ArgumentNullException("element");
            _element = element;
        }

        public static XElement CreateArchiveElement(string type, DateTime utcTimestamp)
        {
            return new XElement("ArchiveData",
                new XAttribute("DO", type),
                new XAttribute("PT", utcTimestamp.ToString(TimestampFormat, CultureInfo.InvariantCulture)));
        }

        public string Type
        {
            get { return (string)_element.Attribute("DO"); }
        }

        public DateTime TimestampUTC
        {
            get { return DateTime.ParseExact((string)_element.Attribute("PT"), TimestampFormat, CultureInfo.InvariantCulture); }
        }

        internal IObservationDataReading DataReading
        {
            get { return new XElementReading(this); }
        }

        public void WriteXML(XmlWriter writer)
        {
            _element.WriteTo(writer);
        }

        private class XElementReading : IObservationDataReading
        {
            private readonly ArchiveData _data;

            public XElementReading(ArchiveData data)
            {
                _data = data;
            }

            public string ReadString(string key)
            {
                XElement el = _data._element.Element(key);
                return el == null ? null : el.Value;
            }

            public long? ReadLong(string key)
            {
                long value;
                if (long.TryParse(ReadString(key), NumberStyles.Integer, CultureInfo.InvariantCulture, out value)) return value;
                return null;
            }

            public string ReadType()
            {
                return _data.Type;
            }

            public DateTime ReadUTCTimestamp()
            {
                return _data.TimestampUTC;
            }

            public bool ReadIsSuccess()
            {
                bool value;
                return bool.TryParse(ReadString("success"), out value) && value;
            }

            public IPAddress ReadIPAddress()
            {
                return IPInterning.TryParse(ReadString("ipAddress"));
            }

            public string ReadUsername()
            {
                return ReadString("targetUserName");
            }
        }
    }
}
