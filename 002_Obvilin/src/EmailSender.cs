/*
 * Builds a mail message from a subject, body and any attachments, then queues it through
 * MailDispatcher. The host stored by Initialize is passed along unchanged, so it is null until
 * Initialize has run.
 */
using System.Linq;
using System.Net.Mail;
using System.Threading.Tasks;

public sealed class EmailSender : IEmailSender
{
	private ClientServiceHost _universe;

	public EmailSender()
	{
	}

	public void Initialize(ClientServiceHost universe)
	{
		_universe = universe;
	}

	public Task SendEmailToAddresses(string subject, string body, CommandType type, Attachment[] attachments = null, bool immediate = false)
	{
		MailMessage tosend = new MailMessage();
		tosend.Subject = subject;
		tosend.Body = body;
		if (attachments != null && attachments.Any())
		{
			foreach (Attachment attachment in attachments)
			{
				tosend.Attachments.Add(attachment);
			}
		}
		// Returns the dispatcher's task; the immediate flag is forwarded as given.
		return MailDispatcher.EnqueueMail(_universe, tosend, type, immediate);
	}
}
