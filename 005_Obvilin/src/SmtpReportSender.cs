/*
 * Queues report e-mails built from NotificationMessage objects and sends them over SMTP with
 * MailKit from one background loop. ApplySettings reads the session settings, sets the default
 * sender account and the per-kind recipient map, and publishes both to the hosted values.
 * QueueReport and the QueueToAddresses overloads turn a message into a QueuedReport on a bounded
 * channel, which StartSendLoop drains. Reports carrying their own SmtpConfig get a dedicated,
 * protocol-logged client that is disposed after the send. All others share one client that is
 * reused while it was last used less than 20 seconds ago.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Security;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using MailKit;
using MailKit.Net.Smtp;
using MailKit.Security;
using Microsoft.Extensions.Logging;
using MimeKit;
using Obvilin.BlipData.Common;
using Obvilin.Service.Shared.BlipData;

/// <summary>
/// Sends e-mails, and manages related settings.
/// </summary>
internal sealed class SmtpReportSender
{
    /// <summary>
    /// Only stores dependencies; nothing is read or connected until ApplySettings or StartSendLoop
    /// is called.
    /// </summary>
    public SmtpReportSender(ILogger<SmtpReportSender> logger, BlipHostedValue<SMTPSettings> smtpSettings, BlipHostedValue<ReportRecipients> recipients)
    {
        this.logger = logger;
        this.smtpSettings = smtpSettings;
        this.reportRecipients = recipients;
    }

    readonly ILogger<SmtpReportSender> logger;

    readonly BlipHostedValue<SMTPSettings> smtpSettings;

    readonly BlipHostedValue<ReportRecipients> reportRecipients;

    /// <summary>
    /// A synchronized map of report recipients per kind of report.
    /// </summary>
    readonly object startStopLock = new object();
    /// <summary>
    /// Keyed by report kind, guarded by startStopLock. A missing key means that kind has no
    /// recipients, because SetRecipients removes the key instead of storing null.
    /// </summary>
    readonly Dictionary<ReportKind, InternetAddressList> recipientsForEvents = new Dictionary<ReportKind, InternetAddressList>();

    /// <summary>
    /// The queue of e-mails waiting to be sent.
    /// </summary>
    readonly Channel<QueuedReport> emailCriticalQueue = Channel.CreateBounded<QueuedReport>(128);

    /// <summary>
    /// The sender address used together with <see cref="senderAccount"/>.
    /// <para>
    /// Can be dynamically modified.
    /// </para>
    /// </summary>
    MailboxAddress? senderAddress;

    /// <summary>
    /// Connection and authentication information for the <see cref="SmtpClient"/>.
    /// <para>
    /// Can be dynamically modified.
    /// </para>
    /// </summary>
    SmtpConfig? senderAccount;

    /// <summary>
    /// The reusable client and the time until which it may be reused.
    /// </summary>
    (SmtpClient client, DateTime timeout)? smtpClientTimeout;


    static readonly NullProtocolLogger smtpProtocolLogger = new NullProtocolLogger();


    /// <summary>
    /// Is to be called once at start-up to start dispatching e-mail.
    /// </summary>
    /// <remarks>This method is to return immediately.</remarks>
    /// <param name="cancel">We stop listening on the queue as soon as this is cancled.</param>
    public void StartSendLoop(CancellationToken cancel)
    {
        // Task.Run returns at once and the task is not awaited. Only this loop reads the channel,
        // so reports are sent one at a time in queue order. Cancelling the token makes
        // WaitToReadAsync throw, which ends the task.
        Task.Run(async () =>
        {
            // Waits until at least one report is readable, then the inner loop drains every report
            // currently available before waiting again.
            while (await emailCriticalQueue.Reader.WaitToReadAsync(cancel))
            {
                while (emailCriticalQueue.Reader.TryRead(out var mail))
                {
                    bool isNewClient = false;
                    SendCompletion clientCreation = default;

                    SmtpClient? client = null;
                    // A config is present only for reports queued through the QueueToAddresses
                    // overload that takes SmtpConfig. Those get a fresh client with protocol
                    // logging instead of the shared one.
                    var settings = mail.GetConfig();
                    if (settings != null)
                    {
                        isNewClient = true;
                        var clientInfo = await CreateClientAndConnectAsync(settings.Value, true);
                        // The connection result is kept only when a completion callback will read
                        // it. Otherwise clientCreation stays default, which is harmless because
                        // the completion call below is skipped when there is no callback.
                        if (mail.GetCompletion() != null)
                        {
                            clientCreation = clientInfo.GetCompletion();
                        }
                        client = clientInfo.GetClient();
                    }
                    else // default
                    {
                        // Returns null when no default account is configured, which sends the
                        // report to the branch that just releases it.
                        client = await TryGetReusableClient();
                    }

                    Exception? sendException = null;
                    if (client != null)
                    {
                        // CreateClientAndConnectAsync returns its client even when connecting or
                        // authenticating failed, so this check is what separates failed
                        // connections from usable ones.
                        if (client.IsConnected && client.IsAuthenticated)
                        {
                            logger.LogInformation("Sending '{Regarding}' to {To}.", mail.GetKind(), mail.Message.Subject, mail.Message.To);
                            // On success the sent callback releases the message owner. The catch
                            // and both else branches invoke it too, so every path through the loop
                            // releases the message.
                            try { await client.SendAsync(mail.Message); mail.GetSent()?.Invoke(); }
                            catch (Exception x)
                            {
                                // Kept so the completion can report a send failure separately from
                                // a connect failure, which comes from clientCreation.Cause.
                                sendException = x;
                                logger.LogWarning(x, "SmtpClient.SendAsync failed for '{Regarding}' to {To}.", mail.GetKind(), mail.Message.Subject, mail.Message.To);
                                mail.GetSent()?.Invoke();
                            }
                        }
                        else
                        {
                            logger.LogWarning("Discarding e-mail to {To} regarding '{Regarding}' after failing to connect to the selected mail server.", mail.GetKind(), mail.Message.Subject, mail.Message.To);
                            mail.GetSent()?.Invoke();
                        }
                    }
                    else
                    {
                        mail.GetSent()?.Invoke();
                    }

                    // Dispatch when done, if applicable.
                    mail.GetCompletion()?.Invoke(new SendOutcome(clientCreation.GetLogText(), clientCreation.Cause, sendException));

                    // Only dedicated clients are disposed here. The shared client stays referenced
                    // by smtpClientTimeout for later reuse.
                    if (isNewClient)
                    {
                        client?.Dispose(); // Dispose of the client, if it was unreusable.
                    }
                }
            }
        }, cancel);
    }

    /// <summary>
    /// Never lets connect or authentication errors escape. It catches them and returns the client
    /// together with a SendCompletion whose Cause holds the exception. The protocol log is read
    /// lazily through a delegate, so the text includes whatever was written up to the moment the
    /// callback asks for it.
    /// </summary>
    async Task<ConnectionResult> CreateClientAndConnectAsync(SmtpConfig senderAccount, bool includeProtocolLog)
    {
        senderAccount.Deconstruct(out var host, out var port, out var tls, out var username, out var password, out _);

        SmtpClient client;
        MemoryStream? protocolLog = null;
        if (includeProtocolLog)
        {
            protocolLog = new MemoryStream();
            client = new SmtpClient(new ProtocolLogger(protocolLog, false));
        }
        else
        {
            client = new SmtpClient();
        }

        Func<string> getProtocolLog = () =>
        {
            // Returns an empty string when logging was not requested. Otherwise it decodes the
            // bytes collected so far with the encoding from TextEncodings.
            return (includeProtocolLog && protocolLog != null) ? TextEncodings.GetEncoding().GetString(protocolLog.ToArray()) ?? string.Empty : string.Empty;
        };

        // A certificate is accepted only when the platform reports no policy errors. A mismatched
        // name or untrusted chain makes ConnectAsync fail, and the error is caught below.
        client.ServerCertificateValidationCallback = (s, c, h, e) => e == SslPolicyErrors.None;

        try
        {
            // Maps the configured mode onto MailKit options. Any value other than the three known
            // modes falls back to SecureSocketOptions.None.
            var socketOptions = tls switch
            {
                ModeKind.NoTLS => SecureSocketOptions.None,
                ModeKind.ImplicitTLS => SecureSocketOptions.SslOnConnect,
                ModeKind.StartTLS => SecureSocketOptions.StartTls,
                _ => SecureSocketOptions.None,
            };

            await client.ConnectAsync(host, port, socketOptions);
            // Authentication is always attempted after connecting, whichever TLS mode is selected.
            await client.AuthenticateAsync(username, password);

            logger.LogInformation(
                "Successfuly connected (and authenticated) an SMTP client for {Username}@{Host}:{Port}, Auth: {Auth}.",
                username, host, port, tls);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Failed to connect (and authenticate) an SMTP client for {Username}@{Host}:{Port}, Auth: {Auth}.",
                username, host, port, tls);

            // The client is returned even on failure. Callers must check IsConnected and
            // IsAuthenticated before using it.
            return new ConnectionResult(client, new SendCompletion(getProtocolLog, ex));
        }

        return new ConnectionResult(client, new SendCompletion(getProtocolLog, null));
    }

    /// <summary>
    /// Implements a sliding 20-second reuse window. Example: a client created at t=0 may be reused
    /// until t=20. A send at t=15 reuses it and moves the limit to t=35. A send at t=40 connects a
    /// new client.
    /// </summary>
    async Task<SmtpClient?> TryGetReusableClient()
    {
        // Takes a local copy because SetConfig and ClearConfig may replace the field from another
        // thread while this method runs.
        var account = senderAccount;
        if (account == null)
        {
            return null;
        }

        // Create a new client, or re-use an old one...

        SmtpClient? client = null;

        // Snapshot of the nullable tuple, so the expiry check and the connection check below look
        // at the same client.
        var timeout = smtpClientTimeout;

        var now = DateTime.UtcNow;
        if (timeout != null && timeout.Value.timeout > now)
        {
            // An expired or disconnected client is never handed out. In that case client stays
            // null and a new connection is made below.
            if (timeout.Value.client.IsConnected && timeout.Value.client.IsAuthenticated)
            {
                // Reset the timer.
                smtpClientTimeout = (timeout.Value.client, DateTime.UtcNow.AddSeconds(20));

                client = timeout.Value.client;
            }
        }

        if (client == null)
        {
            smtpClientTimeout = null;

            // Create a new client (connected and authenticated).
            var newClient = await CreateClientAndConnectAsync(account.Value, false);
            // The new client is stored even if connecting failed. The connection check above keeps
            // a failed client from being reused, and the loop's own check discards the current
            // report.
            smtpClientTimeout = (newClient.GetClient(), DateTime.UtcNow.AddSeconds(20));
            client = newClient.GetClient();
        }

        return client;
    }

    /// <summary>
    /// Sets the sender (SMTP client) to be used.
    /// </summary>
    public void SetConfig(string server, ushort port, ModeKind tls, string username, string password, MailboxAddress address)
    {
        // Each call gets a new identifier. Clearing smtpClientTimeout makes the next default send
        // connect with the new account rather than reuse a client for the old one.
        senderAddress = address;
        senderAccount = new SmtpConfig(server, port, tls, username, password, Guid.NewGuid());
        smtpClientTimeout = null; // I.e. a new connection will be used.
    }

    /// <summary>
    /// After this, SendCriticalTo releases new reports without queueing them. Reports already
    /// queued on the default path find no account and are released unsent.
    /// </summary>
    public void ClearConfig()
    {
        senderAddress = null;
        senderAccount = null;
        smtpClientTimeout = null; // I.e. a new connection will be used.
    }

    /// <summary>
    /// True whenever an entry exists for the kind. SetRecipients ensures that an entry is never
    /// null.
    /// </summary>
    public bool HasRecipients(ReportKind type)
    {
        lock (startStopLock)
        {
            if (recipientsForEvents.TryGetValue(type, out var unused))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Passing null removes the kind, which makes QueueReport drop reports of that kind.
    /// </summary>
    public void SetRecipients(ReportKind type, InternetAddressList? value)
    {
        lock (startStopLock)
        {
            if (value != null)
            {
                var v = value;
                recipientsForEvents[type] = v;
            }
            else
            {
                recipientsForEvents.Remove(type);
            }
        }
    }

    /// <summary>
    /// The kind returned by mail.GetAccount() selects the recipient list. With no list, the message
    /// owner is released at once and nothing is sent.
    /// </summary>
    public void QueueReport(NotificationMessage mail)
    {
        InternetAddressList? recipients;
        lock (startStopLock)
        {
            recipientsForEvents.TryGetValue(mail.GetAccount(), out recipients);
        }

        if (recipients != null)
        {
            SendCriticalTo(mail, recipients);
        }
        else
        {
            mail.Complete();
        }
    }

    void SendCriticalTo(NotificationMessage mail, InternetAddressList recipients)
    {
        // Both the address and the account must be set, otherwise no message is queued and the
        // message owner is released at once.
        var senderAddress = Volatile.Read(ref this.senderAddress);
        var senderAccount = this.senderAccount;
        if (senderAddress != null && senderAccount != null)
        {
            // Null settings select the shared default client in the send loop, and no completion
            // callback is attached, so callers of this path learn nothing about the outcome.
            SendTo(mail, recipients, null, senderAddress, null);
        }
        else
        {
            mail.Complete();
        }
    }

    void SendTo(NotificationMessage mail, InternetAddressList recipients, SmtpConfig? settings, MailboxAddress sender, Action<SendOutcome>? dispatchWhenDone)
    {
        // The message is built now, while the default account is read only when the loop sends it.
        var message = mail.BuildMessage(recipients, sender);
        // The queue holds at most 128 reports. When it is full, TryWrite returns false and this
        // report is not queued: its owner is released and its completion told of the failure here.
        // Otherwise the RxDone callback runs once the send loop takes the report.
        if (!emailCriticalQueue.Writer.TryWrite(new QueuedReport(message, mail.GetAccount(), settings, dispatchWhenDone, () => mail.Complete())))
        {
            mail.Complete();
            dispatchWhenDone?.Invoke(new SendOutcome(() => string.Empty, null, new InvalidOperationException("The e-mail queue is full.")));
        }
    }

    /// <summary>
    /// Tries to send an e-mail through the central email pipeline.
    /// <para>Clients typically uses the <see cref="QueueReport(NotificationMessage)"/> method;
    /// when possible.</para>
    /// </summary>
    public void QueueToAddresses(NotificationMessage mail, string uriList)
    {
        // If the address text does not parse, nothing is queued and the message owner is released.
        if (WeeklyReportScheduler.TryParseAddressList(uriList, out var recipients))
        {
            SendCriticalTo(mail, recipients);
        }
        else
        {
            mail.Complete();
        }
    }

    /// <summary>
    /// Tries to send an e-mail through the central email pipeline.
    /// <para>Clients typically uses the <see cref="QueueReport(NotificationMessage)"/> method;
    /// when possible.</para>
    /// </summary>
    public void QueueToAddresses(NotificationMessage mail, string uriList, SmtpConfig settings, MailboxAddress sender, Action<SendOutcome> dispatchWhenDone)
    {
        // Unlike the overload without settings, this one always reports to dispatchWhenDone. A
        // parse failure is reported with a FormatException and an empty log.
        if (WeeklyReportScheduler.TryParseAddressList(uriList, out var recipients))
        {
            SendTo(mail, recipients, settings, sender, dispatchWhenDone);
        }
        else
        {
            mail.Complete();
            dispatchWhenDone(new SendOutcome(() => string.Empty, null, new FormatException("The recipient addresses do not parse.")));
        }
    }

    /// <summary>
    /// Rebuilds sender and recipient state from the session settings and publishes both to the
    /// hosted values. Any missing or unparsable SMTP field clears the whole sender config instead
    /// of keeping part of it.
    /// </summary>
    public void ApplySettings(ClientStateDatabase database)
    {
        var settings = database.GetSession();

        // To SMTP.

        string? nullableHost = NullIfBlank(settings.GetTextSetting32());

        // All conditions must hold. Example: a port text of "587" parses to 587, while "70000"
        // exceeds the ushort range and clears the config. The password must decrypt from its blob
        // and key, and the sender text must parse as a mailbox.
        if (nullableHost != null && ushort.TryParse(settings.GetTextSetting33(), NumberStyles.Any, CultureInfo.InvariantCulture, out ushort port) &&
            ModeNames.ParseMode(settings.GetTextSetting34()) is ModeKind tls &&
            NullIfBlank(settings.GetTextSetting35()) is string username &&
            settings.GetBlobSetting36() is byte[] passwordBlob &&
            settings.GetBlobSetting37() is byte[] keyBlob &&
            Obvilin.Service.Shared.SMTPSettingsPasswordEncryption.TryDecryptPassword(passwordBlob, keyBlob) is string password &&
            MailboxAddress.TryParse(settings.GetTextSetting38() ?? string.Empty, out var senderAddressObject))
        {
            SetConfig(nullableHost, port, tls, username, password, senderAddressObject);

            // The published settings keep the encrypted password blob and key rather than the
            // decrypted password, and they get a new Guid on each apply.
            smtpSettings.Update(new SMTPSettings(nullableHost, port, ModeNames.FormatMode(tls), username, keyBlob, passwordBlob, settings.GetTextSetting38(), Guid.NewGuid()));
        }
        else // Clear.
        {
            ClearConfig();

            smtpSettings.Update(SMTPSettings.CreateBlankSlate());
        }

        // Each TryParseAddresses call returns the original text only when it parses.
        // ReportRecipients therefore holds null for unparsable text, and the parsed lists come out
        // as e1 to e6.
        var recipients = new ReportRecipients(
            TryParseAddresses(settings.GetTextSetting24(), out var e1), TryParseAddresses(settings.GetTextSetting25(), out var e2), TryParseAddresses(settings.GetTextSetting26(), out var e3), TryParseAddresses(settings.GetTextSetting27(), out var e4), TryParseAddresses(settings.GetTextSetting28(), out var e5), TryParseAddresses(settings.GetTextSetting29(), out var e6));

        // The pair order fixes which setting feeds which kind. A null list removes that kind, so
        // unparsable text disables its reports.
        foreach (var (type, internetAddressList) in new[] { (ReportKind.LicenseInfo, e1), (ReportKind.StartStop, e2), (ReportKind.BlockAdded, e3), (ReportKind.BlockRemoved, e4), (ReportKind.DailyReport, e5), (ReportKind.WeeklyReport, e6) })
        {
            SetRecipients(type, internetAddressList);
        }

        reportRecipients.Update(recipients);
    }

    /// <summary>
    /// Whitespace-only text such as "   " counts as unset and becomes null.
    /// </summary>
    internal static string? NullIfBlank(string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return null;
        }

        return value;
    }

    /// <summary>
    /// A null input is parsed as an empty string. When parsing fails, both the return value and the
    /// list are null.
    /// </summary>
    internal static string? TryParseAddresses(string? value, out InternetAddressList? internetAddressList)
    {
        if (WeeklyReportScheduler.TryParseAddressList(value ?? string.Empty, out var ial))
        {
            internetAddressList = ial;
            return value;
        }

        internetAddressList = null;
        return null;
    }

    /// <summary>
    /// Pairs a client with the outcome of connecting it, so callers get the client even when
    /// connecting failed.
    /// </summary>
    private record struct ConnectionResult
    {
        SmtpClient client;
        SendCompletion completion;

        public ConnectionResult(SmtpClient client, SendCompletion completion)
        {
            this.client = client;
            this.completion = completion;
        }

        public readonly SmtpClient GetClient() => client;
        public void SetClient(SmtpClient value) => client = value;
        public readonly SendCompletion GetCompletion() => completion;
        public void SetCompletion(SendCompletion value) => completion = value;

        public readonly void Deconstruct(out SmtpClient client, out SendCompletion completion)
        {
            client = GetClient();
            completion = GetCompletion();
        }
    }

    /// <summary>
    /// Everything the send loop needs for one report. The message is prebuilt, config is null for
    /// the shared-account path, and sent releases the message owner.
    /// </summary>
    private record struct QueuedReport
    {
        MimeMessage message;
        ReportKind kind;
        SmtpConfig? config;
        Action<SendOutcome>? completion;
        Action? sent;

        public QueuedReport(MimeMessage message, ReportKind kind, SmtpConfig? config, Action<SendOutcome>? completion, Action? sent)
        {
            this.message = message;
            this.kind = kind;
            this.config = config;
            this.completion = completion;
            this.sent = sent;
        }

        public MimeMessage Message
        {
            readonly get => message;
            set => message = value;
        }

        public readonly ReportKind GetKind() => kind;
        public void SetKind(ReportKind value) => kind = value;
        public readonly SmtpConfig? GetConfig() => config;
        public void SetConfig(SmtpConfig? value) => config = value;
        public readonly Action<SendOutcome>? GetCompletion() => completion;
        public void SetCompletion(Action<SendOutcome>? value) => completion = value;
        public readonly Action? GetSent() => sent;
        public void SetSent(Action? value) => sent = value;

        public readonly void Deconstruct(out MimeMessage message, out ReportKind kind, out SmtpConfig? config, out Action<SendOutcome>? completion, out Action? sent)
        {
            message = Message;
            kind = GetKind();
            config = GetConfig();
            completion = GetCompletion();
            sent = GetSent();
        }
    }

    /// <summary>
    /// Connection and login data for one SMTP account. SetConfig gives each instance a new
    /// identifier.
    /// </summary>
    public record struct SmtpConfig
    {
        string server;
        ushort port;
        ModeKind security;
        string userName;
        string password;
        Guid identifier;

        public SmtpConfig(string server, ushort port, ModeKind security, string userName, string password, Guid identifier)
        {
            this.server = server;
            this.port = port;
            this.security = security;
            this.userName = userName;
            this.password = password;
            this.identifier = identifier;
        }

        public readonly string GetServer() => server;
        public void SetServer(string value) => server = value;
        public readonly ushort GetPort() => port;
        public void SetPort(ushort value) => port = value;
        public readonly ModeKind GetSecurity() => security;
        public void SetSecurity(ModeKind value) => security = value;
        public readonly string GetUserName() => userName;
        public void SetUserName(string value) => userName = value;
        public readonly string GetPassword() => password;
        public void SetPassword(string value) => password = value;
        public readonly Guid GetIdentifier() => identifier;
        public void SetIdentifier(Guid value) => identifier = value;

        public readonly void Deconstruct(out string server, out ushort port, out ModeKind security, out string userName, out string password, out Guid identifier)
        {
            server = GetServer();
            port = GetPort();
            security = GetSecurity();
            userName = GetUserName();
            password = GetPassword();
            identifier = GetIdentifier();
        }
    }

    /// <summary>
    /// Passed to completion callbacks. The connect error comes from creating a dedicated client,
    /// the send error from SendAsync, and LogText yields the captured protocol text or an empty
    /// string.
    /// </summary>
    public record struct SendOutcome
    {
        Func<string> logText;
        Exception? connectError;
        Exception? sendError;

        public SendOutcome(Func<string> logText, Exception? connectError, Exception? sendError)
        {
            this.logText = logText;
            this.connectError = connectError;
            this.sendError = sendError;
        }

        public Func<string> LogText
        {
            readonly get => logText;
            set => logText = value;
        }

        public readonly Exception? GetConnectError() => connectError;
        public void SetConnectError(Exception? value) => connectError = value;
        public readonly Exception? GetSendError() => sendError;
        public void SetSendError(Exception? value) => sendError = value;

        public readonly void Deconstruct(out Func<string> logText, out Exception? connectError, out Exception? sendError)
        {
            logText = LogText;
            connectError = GetConnectError();
            sendError = GetSendError();
        }
    }

    /// <summary>
    /// Result of creating a client. Cause is null when connecting and authenticating succeeded, and
    /// the log delegate reads the protocol log on demand.
    /// </summary>
    public record struct SendCompletion
    {
        Func<string> logText;
        Exception? cause;

        public SendCompletion(Func<string> logText, Exception? cause)
        {
            this.logText = logText;
            this.cause = cause;
        }

        public readonly Func<string> GetLogText() => logText;
        public void SetLogText(Func<string> value) => logText = value;

        public Exception? Cause
        {
            readonly get => cause;
            set => cause = value;
        }

        public readonly void Deconstruct(out Func<string> logText, out Exception? cause)
        {
            logText = GetLogText();
            cause = Cause;
        }
    }
}
