using System;
using System.Linq;
using System.Net.Mail;

namespace Obvilin.Client.Core
{
    /// <summary>
    /// A serializable version of the MailMessage class. This is used so that the information
    /// contained in an e-mail message can be sent across application boundaries. 
    /// </summary>
    [Serializable]
    internal sealed class RemotableMailMessage
    {
        private readonly string[] _to;
        private readonly string _from;
        private readonly string _subject;
        private readonly string _body;
        private readonly RemotableMailAttachment[] _attachments;

        /// <summary>
        /// Creates a new remotable mail message.
        /// </summary>
        /// <param name="message">A reference to the MailMessage instance that needs to be
        /// made serializable.</param>
        public RemotableMailMessage(MailMessage message)
        {
            // Addresses are kept as text from MailAddress.ToString, so the serialized copy holds
            // no MailAddress objects.
            this._to = message.To.Select(a => a.ToString()).ToArray();
            // message.From must be set, because a null From throws here.
            this._from = message.From.ToString();
            this._subject = message.Subject;
            this._body = message.Body;
            // Stores an empty array rather than null when there are no attachments, so
            // GetAttachments never returns null.
            if (message.Attachments.Count > 0)
            {
                // Each attachment's content stream is read and then disposed by
                // RemotableMailAttachment, so the source message's attachments cannot be read
                // again.
                this._attachments = message.Attachments.Select(a => new RemotableMailAttachment(a)).ToArray();
            }
            else
            {
                this._attachments = new RemotableMailAttachment[0];
            }
        }

        #region Getters

        /// <summary>
        /// Gets the attachments included in the RemotableMailMessage.
        /// </summary>
        /// <returns>A list of RemotableMailAttachments included in this message.</returns>
        public RemotableMailAttachment[] GetAttachments()
        {
            // Returns the stored array itself, so changes made by a caller show in this message.
            return _attachments;
        }

        /// <summary>
        /// Gets the body of the RemotableMailMessage.
        /// </summary>
        /// <returns>The message contents.</returns>
        public string GetBody()
        {
            return _body;
        }

        /// <summary>
        /// Gets the e-mail address of the originator of this message.
        /// </summary>
        /// <returns>
        /// A System.String that contains the e-mail address. This value is never null.
        /// </returns>
        public string GetFrom()
        {
            return _from;
        }

        /// <summary>
        /// Gets the subject line for this e-mail message.
        /// </summary>
        /// <returns>
        /// A System.String that contains the subject content.
        /// </returns>
        public string GetSubject()
        {
            return _subject;
        }

        /// <summary>
        /// Gets the recipient e-mail addresses for this e-mail message.
        /// </summary>
        /// <returns>
        /// An array of System.String that contains the e-mail addresses. This value is never null.
        /// </returns>
        public string[] GetTo()
        {
            return _to;
        }

        #endregion
    }
}
