namespace Obvilin.Service
{
    using System.ComponentModel;
    using System.Configuration.Install;
    using System.ServiceProcess;

    /// <summary>
    /// Represents the <see cref="ObvilinWindowsService"/> installer.
    /// </summary>
    [RunInstaller(true)]
    public class ObvilinWindowsServiceInstaller : Installer
    {
        #region Constructors
        /// <summary>
        /// Constructs a new installer.
        /// </summary>
        public ObvilinWindowsServiceInstaller()
        {
            // Construct installers
            var processInstaller = new ServiceProcessInstaller();
            var serviceInstaller = new ServiceInstaller();

            // The service runs in the Local System account
            processInstaller.Account = ServiceAccount.LocalSystem;

            // The name to display for the service
            serviceInstaller.DisplayName = "ObvilinService";

            // Description of the service
            serviceInstaller.Description = "Obvilin Intrusion Prevention System (obvilin.com)";

            // The service is started automatically
            serviceInstaller.StartType = ServiceStartMode.Automatic;

            // Start delayed, because the Winmgmt service must be running before ObvilinService can subscribe to events
            serviceInstaller.DelayedAutoStart = true;
            // The service control manager starts Winmgmt before this service, and stopping Winmgmt
            // also stops this service.
            serviceInstaller.ServicesDependedOn = new[] { "Winmgmt" };			// Windows Management Instrumentation

            // Set the service name
            serviceInstaller.ServiceName = "ObvilinService";

            // Add them to the installer
            this.Installers.Add(processInstaller);
            // The name "ObvilinService" must match the one used by the sc calls and StopService.
            this.Installers.Add(serviceInstaller);
        }
        #endregion

        #region Methods
        /// <summary>
        /// Stops the Obvilin service.
        /// </summary>
        public static void StopService()
        {
            // Stop only requests the stop and returns without waiting; it throws if the service is
            // not installed or cannot be stopped.
            ServiceController sc = new ServiceController("ObvilinService");
            sc.Stop();
        }
        #endregion
    }
}
