using System;
using System.Net;
using Obvilin.ClientCommon.Core;
using Xunit;

namespace Obvilin.Client.Tests
{
    public class WinlogonDetectorTests
    {
        private static string LogonEventXml(int id, string time, string user, string domain, string address, string logonType, string status)
        {
            return "<Event xmlns='http://schemas.microsoft.com/win/2004/08/events/event'><System>"
                + "<Provider Name='Microsoft-Windows-Security-Auditing'/><EventID>" + id + "</EventID>"
                + "<TimeCreated SystemTime='" + time + "'/><Channel>Security</Channel></System><EventData>"
                + "<Data Name='TargetUserName'>" + user + "</Data><Data Name='TargetDomainName'>" + domain + "</Data>"
                + "<Data Name='Status'>" + status + "</Data><Data Name='LogonType'>" + logonType + "</Data>"
                + "<Data Name='WorkstationName'>PC1</Data><Data Name='IpAddress'>" + address + "</Data>"
                + "<Data Name='IpPort'>50123</Data></EventData></Event>";
        }

        [Fact]
        public void FailedLogonRecordBecomesObservation()
        {
            var record = new AuditEvent2008(LogonEventXml(4625, "2024-03-01T10:00:00.000Z", " Admin ", "CORP", "203.0.113.9", "3", "0xC000006D"));
            var observation = new WinlogonDetectorObservation(record);
            Assert.Equal(IPAddress.Parse("203.0.113.9"), observation.IPAddress);
            Assert.Equal("admin", observation.User);
            Assert.Equal("corp", observation.DomainName);
            Assert.False(observation.Success);
            Assert.Equal(3, observation.LogonType);
            Assert.Equal(unchecked((int)0xC000006D), observation.Status);
            Assert.Equal(new DateTime(2024, 3, 1, 10, 0, 0, DateTimeKind.Utc), observation.UTCTimestamp);
        }

        [Fact]
        public void SuccessRecordWithoutAddressKeepsTheDashUntilAnRdpConnectionPatchesIt()
        {
            var record = new AuditEvent2008(LogonEventXml(4624, "2024-03-01T10:00:00.000Z", "bob", "corp", "-", "10", "-"));
            Assert.Null(new WinlogonDetectorObservation(record).IPAddress);
            record.PatchWithRDPActivity(new AuditEventNotedRDPActivity(IPAddress.Parse("198.51.100.4"), DateTime.UtcNow, true));
            var observation = new WinlogonDetectorObservation(record);
            Assert.True(observation.Success);
            Assert.Equal(IPAddress.Parse("198.51.100.4"), observation.IPAddress);
            Assert.Null(observation.Status);
        }
    }
}
