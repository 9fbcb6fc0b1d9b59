using System;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using MimeKit;
using Obvilin.Service.Shared;
using Xunit;

namespace Obvilin.Service.Tests
{
    public class SmtpPasswordEncryptionTests
    {
        [Fact]
        public void AnEncryptedPasswordDecryptsWithItsOwnSaltOnly()
        {
            var encrypted = SMTPSettingsPasswordEncryption.TryEncryptPassword("glass är gott").Value;
            var other = SMTPSettingsPasswordEncryption.TryEncryptPassword("glass är gott").Value;

            Assert.Equal("glass är gott", SMTPSettingsPasswordEncryption.TryDecryptPassword(encrypted.PasswordEncrypted, encrypted.PasswordSalt));
            Assert.NotEqual(encrypted.PasswordEncrypted, other.PasswordEncrypted);
            string withOtherSalt;
            try { withOtherSalt = SMTPSettingsPasswordEncryption.TryDecryptPassword(encrypted.PasswordEncrypted, other.PasswordSalt); }
            catch (CryptographicException) { withOtherSalt = null; }
            Assert.NotEqual("glass är gott", withOtherSalt);
        }

        /// <summary>
        /// Formats every message, as the service's console logger does.
        /// </summary>
        sealed class FormattingLogger : ILogger<SmtpReportSender>
        {
            public IDisposable BeginScope<TState>(TState state) => null;
            public bool IsEnabled(LogLevel logLevel) => true;
            public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter) => formatter(state, exception);
        }

        [Fact]
        public async Task AFailedConnectionIsReportedToTheSender()
        {
            var sender = new SmtpReportSender(new FormattingLogger(), null, null);
            using var cancel = new CancellationTokenSource();
            sender.StartSendLoop(cancel.Token);
            var outcome = new TaskCompletionSource<SmtpReportSender.SendOutcome>();
            var settings = new SmtpReportSender.SmtpConfig("127.0.0.1", (ushort)ConsoleConnectionTests.FreePort(), ModeKind.NoTLS, "user", "password", Guid.NewGuid());

            sender.QueueToAddresses(new NotificationMessage(ReportKind.DailyReport, "Daily report", "text"), "admin@example.org", settings, new MailboxAddress("Service", "service@example.org"), result => outcome.TrySetResult(result));

            Assert.NotNull((await outcome.Task.WaitAsync(TimeSpan.FromSeconds(10))).GetConnectError());
            cancel.Cancel();
        }

        [Fact]
        public void AReportBeyondAFullQueueIsReportedToTheSender()
        {
            var sender = new SmtpReportSender(new FormattingLogger(), null, null);
            var settings = new SmtpReportSender.SmtpConfig("127.0.0.1", 25, ModeKind.NoTLS, "user", "password", Guid.NewGuid());
            SmtpReportSender.SendOutcome? outcome = null;

            // No send loop takes reports, so the queue is full after 128 of them.
            for (int i = 0; i <= 128; i++)
            {
                sender.QueueToAddresses(new NotificationMessage(ReportKind.DailyReport, "Daily report", "text"), "admin@example.org", settings, new MailboxAddress("Service", "service@example.org"), result => outcome = result);
            }

            Assert.NotNull(outcome?.GetSendError());
        }

        [Fact]
        public void AReportWithRecipientsButNoSenderReleasesItsOwner()
        {
            var sender = new SmtpReportSender(new FormattingLogger(), null, null);
            sender.SetRecipients(ReportKind.StartStop, InternetAddressList.Parse("admin@example.org"));
            var message = new NotificationMessage(ReportKind.StartStop, "Service stopped", "text");
            message.StartTimeout(TimeSpan.FromMinutes(1));

            sender.QueueReport(message);

            Assert.True(message.GetCompletionTask().IsCompleted);
        }

        [Fact]
        public void AReportToAddressesThatDoNotParseIsReportedAndReleasesItsOwner()
        {
            var sender = new SmtpReportSender(new FormattingLogger(), null, null);
            var settings = new SmtpReportSender.SmtpConfig("127.0.0.1", 25, ModeKind.NoTLS, "user", "password", Guid.NewGuid());
            var verification = new NotificationMessage(ReportKind.LicenseInfo, "code", "code");
            var test = new NotificationMessage(ReportKind.StartStop, "Test", "text");
            verification.StartTimeout(TimeSpan.FromMinutes(1));
            test.StartTimeout(TimeSpan.FromMinutes(1));
            SmtpReportSender.SendOutcome? outcome = null;

            sender.QueueToAddresses(verification, "admin@", settings, new MailboxAddress("Service", "service@example.org"), result => outcome = result);
            sender.QueueToAddresses(test, "admin@");

            Assert.NotNull(outcome?.GetSendError());
            Assert.True(verification.GetCompletionTask().IsCompleted);
            Assert.True(test.GetCompletionTask().IsCompleted);
        }
    }
}
