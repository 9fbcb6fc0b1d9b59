/*
 * Holds one serializable test mail message. The constructor splits a semicolon-separated recipient
 * string through MailSender into an array and keeps the subject, body and an optional attachment,
 * which callers read back through the getters. No field changes after construction.
 */
using System;

namespace Obvilin.Client.Core
{
    [Serializable]
    internal sealed class TestMail
    {
        private readonly string[] _recipients;
        private readonly string _subject;
        private readonly string _body;
        private readonly RemotableMailAttachment _remotableMailAttachment;

        /// <summary>
        /// The attachment defaults to null, so GetAttachment returns null when none was passed.
        /// GetRecipients returns the stored array itself, not a copy.
        /// </summary>
        public TestMail(string recipients, string subject, string body, RemotableMailAttachment attachments = null)
        {
            _recipients = MailSender.RecipientsFromSemicolonSeparatedString(recipients);
            _subject = subject;
            _body = body;
            _remotableMailAttachment = attachments;
        }

        public RemotableMailAttachment GetAttachment()
        {
            return _remotableMailAttachment;
        }

        public string GetBody()
        {
            return _body;
        }

        public string[] GetRecipients()
        {
            return _recipients;
        }

        public string GetSubject()
        {
            return _subject;
        }
    }
}
