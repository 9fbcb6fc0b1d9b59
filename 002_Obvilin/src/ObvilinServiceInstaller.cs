/*
 * Registers the service with the installer framework through two child installers, one for the
 * process account and one for the service settings. StopService stops the installed service
 * through the service controller using the same name.
 */
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

/// <summary>
/// Installs under LocalSystem with a delayed automatic start, dependent on wuauserv. ServiceName
/// must match the one set in ObvilinService.
/// </summary>
[RunInstaller(true)]
public sealed class ObvilinServiceInstaller : Installer
{
	public ObvilinServiceInstaller()
		: base()
	{
		var serviceProcessInstaller = new ServiceProcessInstaller();
		var serviceInstaller = new ServiceInstaller();

		serviceProcessInstaller.Account = ServiceAccount.LocalSystem;
		serviceInstaller.DisplayName = "ObvilinService";
		serviceInstaller.Description = "Service used to observe your network and send statistics to Obvilin";
		serviceInstaller.StartType = ServiceStartMode.Automatic;
		serviceInstaller.DelayedAutoStart = true;
		serviceInstaller.ServicesDependedOn = new string[] {"wuauserv"};
		serviceInstaller.ServiceName = "ObvilinService";

		this.Installers.Add(serviceProcessInstaller);
		this.Installers.Add(serviceInstaller);
	}

	/// <summary>
	/// Stop only sends the stop request and returns. It throws if no service with that name exists
	/// or it cannot be stopped.
	/// </summary>
	public static void StopService()
	{
		ServiceController serviceController = new ServiceController("ObvilinService");
		serviceController.Stop();
	}
}
