/*
 * Queues outgoing mail on a static ActionBlock that runs one job at a time, so sends from many
 * threads happen in posting order. SendMail wraps a message in a MailMessageJob and posts it.
 * HandleJob then loads the SMTP settings, picks the recipients for the job's MailSenderType, sets
 * the sender and passes the message to MailSenderCrossAppDomain.Send. A caller that asked to wait
 * gets a task that HandleJob completes in its finally block, whether the job was sent, skipped or
 * failed.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Net.Mail;
using System.Security.Cryptography;
using Obvilin.Client;
using Obvilin.Client.Repository;
using System.Threading.Tasks;
using Obvilin.ClientCommon;
using System.Threading.Tasks.Dataflow;

namespace Obvilin.Client.Core
{
    /// <summary>
    /// Send mail. Maintains a queue, to avoid delays and multithreadedness issues.
    /// </summary>
    public class MailSender
    {
        /// <summary>
        /// With MaxDegreeOfParallelism at 1, HandleJob never runs alongside itself, so reading
        /// settings and changing a message need no locking.
        /// </summary>
        private static readonly ActionBlock<MailMessageJob> _mailMessageJob = new ActionBlock<MailMessageJob>(job => HandleJob(job), new ExecutionDataflowBlockOptions { MaxDegreeOfParallelism = 1 });
        /// <summary>
        /// An already-finished task that SendMail returns if creating or posting a job throws, so
        /// callers still get a task.
        /// </summary>
        private static readonly Task _completedTask = MakeCompletedTask();

        public class MailMessageJob
        {
            private readonly Universe _universe;
            private MailMessage _mailMessage;
            private string _sendTo;
            private MailSenderType _mailSenderType;
            private readonly TaskCompletionSource<bool> _taskCompletionSource;

            public Universe Universe { get { return _universe; } }

            /// <summary>
            /// A completion source is created only when wait is true; otherwise Completion is null
            /// and Complete does nothing.
            /// </summary>
            public MailMessageJob(Universe universe, MailMessage mailMessage, MailSenderType mailSenderType, string sendTo = null, bool wait = false)
            {
                _universe = universe;
                _mailMessage = mailMessage;
                _mailSenderType = mailSenderType;
                _sendTo = sendTo;
                if (wait)
                {
                    _taskCompletionSource = new TaskCompletionSource<bool>();
                }
            }

            public void Complete()
            {
                if (_taskCompletionSource != null)
                {
                    _taskCompletionSource.SetResult(true);
                }
            }

            public bool Wait { get { return _taskCompletionSource != null; } }
            public Task Completion { get { return _taskCompletionSource == null ? null : _taskCompletionSource.Task; } }

            public MailMessage MailMessage { get { return _mailMessage; } }
            public MailSenderType MailSenderType { get { return _mailSenderType; } }
            public string SendTo { get { return _sendTo; } }
        }

        private static void HandleJob(MailMessageJob job)
        {
            string subject = null;
            try
            {
                var mailMessage = job.MailMessage;

                // Settings are read again for every job, so a change to the SMTP or recipient
                // settings applies to the next queued message.
                var settings = new Settings(job.Universe.RepositoryFactory);
                subject = mailMessage.Subject;
                var mailSettings = GetMailSettings(settings);

                // GetMailSettings returns null when the port, host or sender address can't be
                // used. Returning here still reaches the finally block, which completes the job.
                if (mailSettings == null)
                {
                    wLog2.Log("Will not send mail; no mail settings found");
                    return;
                }

                string sendTo = null;
                // Each type maps to its own recipient setting, and Test uses the address carried
                // in the job. Any type not listed leaves sendTo null and is skipped below.
                switch (job.MailSenderType)
                {
                    case MailSenderType.LicenseInfo:
                        sendTo = settings.SendLicenseInfoTo;
                        break;
                    case MailSenderType.StartStop:
                        sendTo = settings.SendStartStopTo;
                        break;
                    case MailSenderType.AddRule:
                        sendTo = settings.SendAddRuleTo;
                        break;
                    case MailSenderType.RemoveRule:
                        sendTo = settings.SendRemoveRuleTo;
                        break;
                    case MailSenderType.DailyReport:
                        sendTo = settings.SendDailyReportTo;
                        break;
                    case MailSenderType.WeeklyReport:
                        sendTo = settings.SendWeeklyReportTo;
                        break;
                    case MailSenderType.Test:
                        sendTo = job.SendTo;
                        break;
                }
                if (string.IsNullOrEmpty(sendTo))
                {
                    wLog2.Log("Will not send mail because no address is given for this type of email");
                    return;
                }

                wLog2.Log("Will send mail to " + sendTo);
                mailMessage.From = new MailAddress(settings.SMTPSenderAddress);

                var recipients = RecipientsFromSemicolonSeparatedString(sendTo);
                foreach (var to in recipients)
                {
                    mailMessage.To.Add(to);
                }

                // When job.Wait is true, Send runs synchronously, so Complete in the finally fires
                // only after the send attempt. Otherwise Send starts a background task and the job
                // completes at once.
                MailSenderCrossAppDomain.Send(mailSettings, new RemotableMailMessage(mailMessage), job.Wait);
            }
            catch (Exception ex)
            {
                // Exceptions are logged and not rethrown, so one bad message doesn't fault the
                // ActionBlock and stop later jobs.
                wLog2.Log(string.Format("Failed to send mail message with subject {0}: {1}", subject ?? "<unknown subject>", ex), LOGSEVERITY.NOTICE);
            }
            finally
            {
                job.Complete();
            }
        }

        internal static string[] RecipientsFromSemicolonSeparatedString(string sendTo)
        {
            var rawArray = sendTo.Split(new[]{";", ","}, StringSplitOptions.RemoveEmptyEntries);
            var withoutEmptiesAndDuplicates = rawArray.Where(str => !string.IsNullOrWhiteSpace(str)).Distinct(StringComparer.InvariantCultureIgnoreCase);
            return withoutEmptiesAndDuplicates.ToArray();
        }

        private static MailSettings GetMailSettings(Settings s)
        {
            int port = s.SMTPPort;
            string host = s.SMTPHost;
            bool useSSL = s.SMTPUseSSL;
            var useSSLMethod = s.SMTPUseSSLMethod;
            string senderAddress = s.SMTPSenderAddress;
            string username = s.SMTPUsername;
            string password = s.GetDecryptedSMTPPassword();

            // Settings are usable only with a positive port, a non-blank host and a sender address
            // containing '@'. Username and password may be empty, and then no credentials are
            // given to the SMTP server.
            if ((port > 0) &&
                (!string.IsNullOrWhiteSpace(host)) &&
                (!string.IsNullOrWhiteSpace(senderAddress) && senderAddress.Contains("@")))
            {
                return new MailSettings(port, host, useSSL, useSSLMethod, username, password, senderAddress);
            }
            {
                return null;
            }
        }
        public static System.Collections.Concurrent.ConcurrentQueue<MailMessageJob> mailQueue;
        public static System.Threading.ManualResetEvent mailTrigger;
        static System.Threading.Thread eventThread = null;
        static MailSender mailSenderProcess = null;
        static bool threadIsRunning = false;

        private static Task MakeCompletedTask()
        {
            var tcs = new TaskCompletionSource<bool>();
            tcs.SetResult(true);
            return tcs.Task;
        }

        public static Task SendMail(Universe universe, MailMessage mailMessage, MailSenderType mailSenderType, bool wait)
        {
            try
            {
                // No explicit recipient is passed, so jobs posted here get their addresses only
                // from the settings for their type.
                var job = new MailMessageJob(universe, mailMessage, mailSenderType, null, wait);
                
                _mailMessageJob.Post(job);

                // This is null when wait is false, because the job then has no completion source.
                return job.Completion;
            }
            catch (Exception)
            {
            }
            return _completedTask;
        }
    }
}
