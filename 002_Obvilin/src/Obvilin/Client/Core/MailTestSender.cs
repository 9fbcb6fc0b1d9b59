/*
 * Sends a test mail over SMTP on a background task and reports the outcome on a UI dispatcher.
 * Send starts a task that hands the settings and mail to AppDomainHelper.ExecuteInMailAppDomain
 * together with SendMailAction, then posts the result to the dispatcher callback. SendMailAction
 * builds the EASendMail server and message and returns any send error as a value, or null on
 * success.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace Obvilin.Client.Core
{
  class MailTestSender
  {
    private static Exception SendMailAction(Tuple<MailSettings, TestMail> mailSettingsAndRecipient)
    {
      var mailSettings = mailSettingsAndRecipient.Item1;
      var testMail = mailSettingsAndRecipient.Item2;
      
      // This assigns the process-wide ServicePointManager callback on every send, so it affects
      // all other .NET certificate checks in the process as well.
      System.Net.ServicePointManager.ServerCertificateValidationCallback = VeryAllowingRemoteCertificateValidationCallback;
      
      var smtpClient = new EASendMail.SmtpClient();
      var smtpServer = new EASendMail.SmtpServer(mailSettings.GetHostname(), mailSettings.GetPort());

      // With SSL off, ConnectType keeps the library's default.
      if (mailSettings.GetUseSSL())
      {
        switch (mailSettings.GetUseSSLMethod())
        {
          case UseSSLMethod.InformedGuess:
            smtpServer.ConnectType = EASendMail.SmtpConnectType.ConnectSSLAuto;
            break;
          case UseSSLMethod.ExplicitSTARTTLS:
            smtpServer.ConnectType = EASendMail.SmtpConnectType.ConnectSTARTTLS;
            break;
          case UseSSLMethod.ImplicitSSL:
            smtpServer.ConnectType = EASendMail.SmtpConnectType.ConnectDirectSSL;
            break;
          default:
            // This throw comes before the try block, so an unknown method propagates instead of
            // being returned as a result.
            throw new ArgumentOutOfRangeException();
        }
      }

      // Credentials are set only when the username has a non-whitespace character.
      if (!string.IsNullOrWhiteSpace(mailSettings.GetUsername()))
      {
        smtpServer.User = mailSettings.GetUsername();
        smtpServer.Password = mailSettings.GetPassword();
      }

      try
      {
        var oMail = new EASendMail.SmtpMail("YOUR-EASENDMAIL-LICENSE-CODE");
        
        oMail.Subject = testMail.GetSubject();
        oMail.From = new EASendMail.MailAddress(mailSettings.GetSenderAddress());

        foreach (var recipientAddress in testMail.GetRecipients())
          oMail.To.Add(new EASendMail.MailAddress(recipientAddress));

        oMail.TextBody = testMail.GetBody();

        if (testMail.GetAttachment() != null)
          oMail.AddAttachment(testMail.GetAttachment().GetFilename(), testMail.GetAttachment().GetContents());

        smtpClient.SendMail(smtpServer, oMail);

        return null;
      }
      catch (Exception ex)
      {
        var exceptionType = ex.GetType();

        // A non-serializable exception is replaced by a plain Exception holding its type name and
        // text, so the returned value stays serializable.
        if (exceptionType.IsSerializable)
          return ex;
        else
        {
          var errMsg = string.Format("Non-serializable exception: {0} {1}", exceptionType.FullName, ex);

          return new Exception(errMsg);
        }
      }
    }

    private static bool VeryAllowingRemoteCertificateValidationCallback(
      object sender2, X509Certificate certificate, X509Chain chain,
      System.Net.Security.SslPolicyErrors sslPolicyErrors)
    {
      // A certificate is accepted only when no SSL policy error was reported.
      return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
    }

    public static void Send(MailSettings mailSettings, TestMail testMail, Dispatcher dispatcher, Action<Exception> dispatcherCallback)
    {
      Task.Factory.StartNew(() =>
      {
        var result = AppDomainHelper.ExecuteInMailAppDomain(Tuple.Create(mailSettings, testMail), SendMailAction);

        // BeginInvoke queues the callback to run on the dispatcher's thread without blocking this
        // task.
        dispatcher.BeginInvoke(new Action(() => dispatcherCallback(result)));
      });
    }
  }
}
