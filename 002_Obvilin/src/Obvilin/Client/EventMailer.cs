/*
 * Wraps a subject, body and optional attachments in a MailMessage and passes it to MailSender with
 * the stored universe, the recipient type and the wait flag. SetUniverse must be called first,
 * since _universe is handed through unchanged.
 */
using System.Linq;
using System.Net.Mail;
using System.Threading.Tasks;

using Obvilin.Client.Core;

namespace Obvilin.Client
{
    public class EventMailer : IEventMailer
    {
        private Universe _universe;

        public void SetUniverse(Universe universe)
        {
            _universe = universe;
        }

        public Task MailOnEvent(string subject, string body, MailSenderType recipient, Attachment[] attachments = null, bool wait = false)
        {
            var mailMessage = new MailMessage
            {
                Subject = subject,
                Body = body
            };

            // A null or empty attachment array adds nothing; each attachment is added as is.
            if (attachments != null && attachments.Any())
            {
                foreach (var attachment in attachments)
                {
                    mailMessage.Attachments.Add(attachment);
                }
            }
            return MailSender.SendMail(_universe, mailMessage, recipient, wait);
        }
    }
}
