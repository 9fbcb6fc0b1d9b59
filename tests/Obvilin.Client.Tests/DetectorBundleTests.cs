using System;
using System.Linq;
using Obvilin.ClientCommon.Core;
using Xunit;

namespace Obvilin.Client.Tests
{
    public class DetectorBundleTests
    {
        private const string Ns = "http://schemas.microsoft.com/win/2004/08/events/event";

        private static string EventXml(string provider, long id, string time, params string[] data)
        {
            return "<Event xmlns='" + Ns + "'><System><Provider Name='" + provider + "'/><EventID>" + id + "</EventID>"
                + "<TimeCreated SystemTime='" + time + "'/><Channel>Application</Channel></System><EventData>"
                + string.Concat(data.Select(d => "<Data>" + d + "</Data>")) + "</EventData></Event>";
        }

        [Fact]
        public void SqlLogonFailureRecordBecomesObservation()
        {
            var record = new SQLFailureEvent2008(EventXml("MSSQLSERVER", 18456, "2024-03-01T10:00:00.000Z",
                " SA ", "Reason: Password did not match.", "[CLIENT: 203.0.113.7]"));
            var observation = new SQLLogonDetectorObservation(record);
            Assert.Equal("203.0.113.7", observation.IPAddress.ToString());
            Assert.Equal("sa", observation.User);
            Assert.False(observation.Success);
            Assert.Equal(new DateTime(2024, 3, 1, 10, 0, 0, DateTimeKind.Utc), observation.UTCTimestamp);
        }

        [Fact]
        public void SqlLogonSuccessFromLocalMachineTakesClientTextFromSecondItem()
        {
            var record = new SQLFailureEvent2008(EventXml("MSSQLSERVER", 18454, "2024-03-01T10:00:00.000Z",
                "sa", "[CLIENT: &lt;local machine&gt;]"));
            var observation = new SQLLogonDetectorObservation(record);
            Assert.True(observation.Success);
            Assert.Equal("127.0.0.1", observation.IPAddress.ToString());
        }

        [Fact]
        public void ExchangeSmtpSubmitRecordBecomesObservation()
        {
            var record = new SMTPFailureEvent2008(EventXml("MSExchangeFrontEndTransport", 1035, "2024-03-01T10:00:00.000Z",
                "SMTPSubmit", "Default Frontend", "user", "198.51.100.20"), null);
            var observation = new SMTPExchangeDetectorObservation(record);
            Assert.Equal("198.51.100.20", observation.IPAddress.ToString());
            Assert.Equal("Default Frontend", observation.SMTPConnector);
            Assert.False(observation.Success);
        }

        [Fact]
        public void ExchangeRecordOtherThanSmtpSubmitHasNoAddress()
        {
            var record = new SMTPFailureEvent2008(EventXml("MSExchangeTransport", 1035, "2024-03-01T10:00:00.000Z",
                "SMTPReceive", "Default", "user", "198.51.100.20"), null);
            Assert.Null(record.IPAddress);
            Assert.Null(record.SMTPConnector);
        }
    }
}
