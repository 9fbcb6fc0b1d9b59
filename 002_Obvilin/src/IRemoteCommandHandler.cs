/// <summary>
/// Contract for a remote command handler that acts on the client host object.
/// </summary>
internal interface IRemoteCommandHandler
{
	void Handle(Obvilin.Client.Universe host);
}

public enum CommandType
{
	Test,
	LicenseInfo,
	DailyReport,
	WeeklyReport,
	AddRule,
	RemoveRule,
	StartStop
}

internal enum ServiceState
{
	Unknown,
	Starting,
	Started,
	Stopping,
	Stopped
}
