// Stand-in for EASendMail (commercial, not served on NuGet): the members the project calls, sending through
// System.Net.Mail. System.Net.Mail speaks STARTTLS only, so every TLS mode here upgrades the connection with STARTTLS.
// The licence code given to SmtpMail is kept and checks nothing. Written from the project's callers.
using System.Collections.Generic;
using System.IO;
using System.Net;

namespace EASendMail
{
    public enum SmtpConnectType
    {
        ConnectNormal,
        ConnectSSLAuto,
        ConnectSTARTTLS,
        ConnectDirectSSL,
    }

    public class SmtpServer
    {
        public SmtpServer(string server, int port)
        {
            Server = server;
            Port = port;
        }

        public string Server { get; }
        public int Port { get; }
        public SmtpConnectType ConnectType { get; set; }
        public string User { get; set; }
        public string Password { get; set; }
    }

    public class MailAddress
    {
        public MailAddress(string address)
        {
            Address = address;
        }

        public string Address { get; }
    }

    public class AddressCollection : List<MailAddress>
    {
    }

    public class Attachment
    {
        internal string FileName;
        internal byte[] Content;
    }

    public class SmtpMail
    {
        readonly List<Attachment> _attachments = new List<Attachment>();

        public SmtpMail(string licenseCode)
        {
        }

        public string Subject { get; set; }
        public MailAddress From { get; set; }
        public AddressCollection To { get; } = new AddressCollection();
        public string TextBody { get; set; }

        public Attachment AddAttachment(string fileName, byte[] content)
        {
            var attachment = new Attachment { FileName = fileName, Content = content };
            _attachments.Add(attachment);
            return attachment;
        }

        internal System.Net.Mail.MailMessage ToMailMessage()
        {
            var message = new System.Net.Mail.MailMessage { From = new System.Net.Mail.MailAddress(From.Address), Subject = Subject, Body = TextBody };
            foreach (var to in To)
            {
                message.To.Add(to.Address);
            }
            foreach (var attachment in _attachments)
            {
                message.Attachments.Add(new System.Net.Mail.Attachment(new MemoryStream(attachment.Content), Path.GetFileName(attachment.FileName)));
            }
            return message;
        }
    }

    public class SmtpClient
    {
        public void SendMail(SmtpServer server, SmtpMail mail)
        {
            using (var client = new System.Net.Mail.SmtpClient(server.Server, server.Port))
            using (var message = mail.ToMailMessage())
            {
                client.EnableSsl = server.ConnectType != SmtpConnectType.ConnectNormal;
                if (!string.IsNullOrEmpty(server.User))
                {
                    client.Credentials = new NetworkCredential(server.User, server.Password);
                }
                client.Send(message);
            }
        }
    }
}
