using System;
using System.Reflection;
using Obvilin.Client.Core;

namespace Obvilin.Client.Wpf.UserControls
{
	/// <summary>
	/// The SMTP settings as the mail page edits them; copied from the settings once, written back
	/// by the page.
	/// </summary>
	public class MailSettingsViewModel
	{
		public MailSettingsViewModel(Core.Settings settings)
		{
			Host = settings.SMTPHost;
			From = settings.SMTPSenderAddress;
			Username = settings.SMTPUsername;
			Password = settings.GetDecryptedSMTPPassword();
			Port = settings.SMTPPort;
			UseSSL = settings.SMTPUseSSL;
			UseSSLMethod = settings.SMTPUseSSLMethod;
		}

		public string Host { get; set; }
		public string From { get; set; }
		public string Username { get; set; }
		public string Password { get; set; }
		public int Port { get; set; }
		public bool UseSSL { get; set; }
		public UseSSLMethod UseSSLMethod { get; set; }

		internal MailSettings ToMailSettings()
		{
			return new MailSettings(Port, Host, UseSSL, UseSSLMethod, Username, Password, From);
		}
	}

	/// <summary>
	/// The system page's choices. Logging on means every entry is kept (log level 0); off keeps
	/// errors only (level 5, the highest severity callers use).
	/// </summary>
	public class SystemSettingsViewModel
	{
		private const int LoggingOnLevel = 0;
		private const int LoggingOffLevel = 5;

		public SystemSettingsViewModel(Core.Settings settings)
		{
			IsLogging = settings.LogLevel < LoggingOffLevel;
			RemoteStatusEnabled = settings.RemoteStatusEnabled;
			BlockingProvider = settings.BlockingProvider;
			ThisVersion = Assembly.GetExecutingAssembly().GetName().Version;
		}

		public bool IsLogging { get; set; }
		public bool RemoteStatusEnabled { get; set; }
		public string BlockingProvider { get; set; }
		public Version ThisVersion { get; private set; }

		public int LogLevelCode
		{
			get { return IsLogging ? LoggingOnLevel : LoggingOffLevel; }
		}
	}
}
