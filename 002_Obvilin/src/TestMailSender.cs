/*
 * Sends a trial email and reports the outcome on a given Dispatcher. SendTestMailAsync starts a
 * task that runs TestSend through AppDomainRunner.RunInDomain. TestSend maps MailSettings onto an
 * EASendMail SmtpServer, builds the message from TestMail, and returns null on success or the
 * caught exception otherwise. A non-serializable exception is replaced by a plain Exception whose
 * message names the original type and includes its text.
 */
using System;
using System.Windows.Threading;
using System.Threading.Tasks;
using EASendMail;
using Obvilin.Client.Core;

#nullable enable

sealed class TestMailSender
{
    private static Exception? TestSend(Tuple<MailSettings, TestMail> tuple)
    {
        var config = tuple.Item1;
        var mail = tuple.Item2;

        // This sets a process-wide callback, which affects every ServicePointManager connection in
        // the domain where it runs. ValidateCertificate accepts a certificate only when there are
        // no policy errors.
        System.Net.ServicePointManager.ServerCertificateValidationCallback = ValidateCertificate;

        var client = new SmtpClient();
        var server = new SmtpServer(config.ServerName, config.ServerPort);
        // Without SSL settings the server keeps its default connect type. An unknown UseSSLMethod
        // throws here, outside the try block, so it propagates instead of being returned.
        if (config.HasSSLSettings)
        {
            switch (config.GetUseSSLMethodSetting)
            {
                case UseSSLMethod.InformedGuess:
                    server.ConnectType = SmtpConnectType.ConnectSSLAuto;
                    break;
                case UseSSLMethod.ExplicitSTARTTLS:
                    server.ConnectType = SmtpConnectType.ConnectSTARTTLS;
                    break;
                case UseSSLMethod.ImplicitSSL:
                    server.ConnectType = SmtpConnectType.ConnectDirectSSL;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
        // Credentials are set only when a non-blank user name is given.
        if (!string.IsNullOrWhiteSpace(config.UserName))
        {
            server.User = config.UserName;
            server.Password = config.Credential;
        }

        SmtpMail smtpMail;
        try
        {
            smtpMail = new SmtpMail("TryIt");
            smtpMail.Subject = mail.Subject;
            smtpMail.From = new MailAddress(config.Sender);
            foreach (var recipient in mail.Recipients)
                smtpMail.To.Add(new MailAddress(recipient));
            smtpMail.TextBody = mail.Body;
            if (mail.Attachment != null)
            {
                var attachment = smtpMail.AddAttachment(mail.Attachment.stream, mail.Attachment.name);
            }

            client.SendMail(server, smtpMail);

            return null;
        }
        catch (Exception e)
        {
            var et = e.GetType();
            if (et.IsSerializable)
            {
                return e;
            }
            else
            {
                return new Exception(string.Format("The original exception type ({0}) was not serializable. It was:\n{1}", et.FullName, e));
            }
        }
    }

    private static bool ValidateCertificate(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors policyErrors) => policyErrors == System.Net.Security.SslPolicyErrors.None;

    public static void SendTestMailAsync(MailSettings config, TestMail mail, Dispatcher callbackDispatcher, Action<Exception?> onTestResult)
    {
        // The task is not awaited. The result reaches the caller only through onTestResult, which
        // is queued asynchronously on callbackDispatcher's thread.
        var complicatedAndPretentiousJustForTheDebuggersCallstack = Task.Factory.StartNew(() =>
        {
            var e = AppDomainRunner.RunInDomain(Tuple.Create(config, mail), TestSend);

            callbackDispatcher.BeginInvoke(new Action(() => onTestResult(e)));
        });
    }
}
