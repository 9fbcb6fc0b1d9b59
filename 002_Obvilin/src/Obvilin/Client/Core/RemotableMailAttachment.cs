using System;
using System.IO;
using System.Net.Mail;

namespace Obvilin.Client.Core
{
    /// <summary>
    /// A class that encapsulates the information in a MailAttachment instance in a serializable form.
    /// </summary>
    [Serializable]
    internal sealed class RemotableMailAttachment
    {
        private readonly string _filename;
        private readonly string _mimeType;
        /// <summary>
        /// The whole attachment is held in memory so that it is serialized along with the object.
        /// </summary>
        private readonly byte[] _contents;

        /// <summary>
        /// Creates a new RemotableMailAttachment instance that will contain a remotable version
        /// of a MailAttachment.
        /// </summary>
        /// <param name="filename">The filename as it should appear in the attachment.</param>
        /// <param name="mimeType">The mime type that should be communicated.</param>
        /// <param name="contents">The contents of the file to send.</param>
        public RemotableMailAttachment(string filename, string mimeType, byte[] contents)
        {
            // Stores the arguments as given. contents is kept by reference, not copied.
            this._filename = filename;
            this._mimeType = mimeType;
            this._contents = contents;
        }

        /// <summary>
        /// Creates a new RemotableMailAttachment instance that will contain a remotable version of the
        /// supplied attachment.
        /// </summary>
        /// <param name="attachment">A reference to the non-remotable attachment that
        /// needs to be converted to a remotable form.</param>
        public RemotableMailAttachment(Attachment attachment)
        {
            this._filename = attachment.Name;
            this._mimeType = attachment.ContentType.MediaType;

            byte[] contents;
            // Disposing the reader also disposes attachment.ContentStream, so the source
            // attachment's stream cannot be read afterwards.
            using (BinaryReader reader = new BinaryReader(attachment.ContentStream))
            {
                // Reads from the stream's current position and requests Length bytes. The stream
                // must support Length, and the length is cast to int, so the content must fit in
                // an int.
                contents = reader.ReadBytes((int)attachment.ContentStream.Length);
            }
            this._contents = contents;
        }

        /// <summary>
        /// Converts this RemotableMailAttachment to an Attachment instance.
        /// </summary>
        public Attachment ToMailAttachment()
        {
            // The MemoryStream wraps _contents without copying. The returned Attachment owns it
            // and disposes it when the Attachment itself is disposed.
            MemoryStream contentStream = new MemoryStream(_contents);
            return new Attachment(contentStream, _filename, _mimeType);
        }

        #region Getters

        /// <summary>
        /// Gets the binary contents of the attachment.
        /// </summary>
        /// <returns>An array of bytes.</returns>
        public byte[] GetContents()
        {
            // Returns the internal array, not a copy.
            return _contents;
        }

        /// <summary>
        /// Gets the name that will be assigned to this attachment in the e-mail message.
        /// Additionally, this name is used to help the recipient determine how to treat the attachment.
        /// </summary>
        /// <returns>A System.String that represents the name associated
        /// with the attachment.</returns>
        public string GetFilename()
        {
            return _filename;
        }

        /// <summary>
        /// Gets the mime type that will be assigned to this attachment in the e-mail message.
        /// </summary>
        /// <returns>A System.String that defines the Multipurpose Internet Mail Exchange type name of
        /// the attachment.</returns>
        public string GetMimeType()
        {
            return _mimeType;
        }

        #endregion
    }
}
