using System;
using System.Linq;
using System.Threading.Tasks;
using EASendMail;
using Obvilin.ClientCommon;

namespace Obvilin.Client.Core
{
    internal class MailSenderCrossAppDomain
    {
        /// <summary>
        /// Performs the actual mail senidng.
        /// </summary>
        /// <param name="mailSettingsAndRecipient">User SMTP credentials and the E-mail message to be sent.</param>
        /// <returns>Null on success, an <see cref="Exception"/> object if an exception occured.</returns>
        private static Exception SendMailAction(Tuple<MailSettings, RemotableMailMessage> mailSettingsAndRecipient)
        {
            // Settings
            var mailSettings = mailSettingsAndRecipient.Item1;
            var mailMessage = mailSettingsAndRecipient.Item2;

            // Create EASendMail SmtpClient instance
            var sender = new SmtpClient();

            // Setup the SMTP server
            var smtp = new SmtpServer(mailSettings.GetHostname(), mailSettings.GetPort());

            // Setup which SSL strategy to use, if any.
            if (mailSettings.GetUseSSL())
            {
                switch (mailSettings.GetUseSSLMethod())
                {
                    case UseSSLMethod.InformedGuess:
                        smtp.ConnectType = SmtpConnectType.ConnectSSLAuto;
                        break;
                    case UseSSLMethod.ExplicitSTARTTLS:
                        smtp.ConnectType = SmtpConnectType.ConnectSTARTTLS;
                        break;
                    case UseSSLMethod.ImplicitSSL:
                        smtp.ConnectType = SmtpConnectType.ConnectDirectSSL;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }

            // Provide credentials for the SMTP server.
            if ((!string.IsNullOrWhiteSpace(mailSettings.GetUsername())))
            {
                smtp.User = mailSettings.GetUsername();
                smtp.Password = mailSettings.GetPassword();
            }

            try
            {
                // Build our EASendMail object.
                var eaMailMessage = new EASendMail.SmtpMail("EASENDMAIL-LICENSE-CODE-PLACEHOLDER") { Subject = mailMessage.GetSubject(), From = new MailAddress(mailSettings.GetSenderAddress()) };

                foreach (var to in mailMessage.GetTo())
                {
                    eaMailMessage.To.Add(new MailAddress(to));
                }

                eaMailMessage.TextBody = mailMessage.GetBody();

                // Add any attachements
                if (mailMessage.GetAttachments().Any())
                {
                    foreach (var attachment in mailMessage.GetAttachments())
                    {
                        var eaAttachment = eaMailMessage.AddAttachment(attachment.GetFilename(), attachment.GetContents());
                    }
                }

                sender.SendMail(smtp, eaMailMessage);

                return null;
            }
            catch (Exception ex)
            {
                var type = ex.GetType();
                // Only serializable exceptions can cross the AppDomain boundary; others are
                // reduced to a plain Exception carrying their type name and text.
                if (type.IsSerializable)
                {
                    return ex;
                }
                else
                {
                    return new Exception(string.Format("Non-serializable exception: {0} {1}", type.FullName, ex));
                }
            }
        }

        /// <summary>
        /// Sends an e-mail message in another secure, isolated AppDomain.
        /// </summary>
        /// <param name="mailSettings">Credentials for the SMTP server.</param>
        /// <param name="mailMessage">The mail to be sent.</param>
        /// <param name="wait">If true, will wait until sending is complete. If false, will use ThreadPool to send separately.</param>
        public static void Send(MailSettings mailSettings, RemotableMailMessage mailMessage, bool wait)
        {
            // The GUID ties the start, success and failure log lines of one mail together.
            Action action = () =>
            {
                var thing = Guid.NewGuid();
                try
                {
                    wLog2.Log(string.Format("Will send mail {3} from {0} to {1} with subject {2}", mailMessage.GetFrom(), string.Join(", ", mailMessage.GetTo()), mailMessage.GetSubject(), thing));
                    // A non-null result is a failure reported by the send action itself;
                    // exceptions from the domain call are caught below.
                    var executionResult = AppDomainHelper.ExecuteInMailAppDomain(Tuple.Create(mailSettings, mailMessage), SendMailAction);

                    if (executionResult != null)
                    {
                        wLog2.Log(string.Format("Exception sending mail {1}: {0}", executionResult, thing), LOGSEVERITY.ERROR);
                    }
                    else
                    {
                        wLog2.Log(string.Format("Successfully sent mail {0}", thing));
                    }
                }
                catch (Exception ex)
                {
                    wLog2.Log(string.Format("Exception sending mail {1}: {0}", ex, thing), LOGSEVERITY.ERROR);
                }
            };

            // Without wait the send runs on the thread pool, so the queue moves on and the job
            // completes before the mail is actually sent.
            if (wait)
            {
                action.Invoke();
            }
            else
            {
                Task.Factory.StartNew(action);
            }
        }
    }
}
