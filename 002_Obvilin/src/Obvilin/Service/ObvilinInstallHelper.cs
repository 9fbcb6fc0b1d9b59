namespace Obvilin.Service
{
    using System;
    using System.Configuration.Install;
    using System.Diagnostics;
    using System.Reflection;
    using System.ServiceProcess;

    using Obvilin.Client;
    using Obvilin.Client.Core;

    /// <summary>
    /// Provides static methods to install and uninstall the Obvilin service.
    /// </summary>
    public static class ObvilinInstallHelper
    {
        public static void InstallObvilinService()
        {
            // Runs the installers marked with RunInstaller in this assembly, such as
            // ObvilinWindowsServiceInstaller.
            ManagedInstallerClass.InstallHelper(new[] { Assembly.GetExecutingAssembly().Location });

            // Failing to set recovery options does not fail the install.
            try
            {
                var name = "ObvilinService";
                SetRecoveryOptions_RestartOnFail(name);
            }
            catch
            {
            }

            // Runs after install so the registered binPath is the quoted path of this program.
            EnsureServicePathCorrect();
        }

        public static void EnsureServicePathCorrect()
        {
            try
            {
                string programPath = typeof(Program).Assembly.Location;
                string serviceName = "ObvilinService";
                SetServiceProgramName(serviceName, programPath);
            }
            catch
            {
            }
        }

        public static void UninstallObvilinService()
        {
            // "/u" makes the same installers uninstall the service.
            ManagedInstallerClass.InstallHelper(new[] { "/u", Assembly.GetExecutingAssembly().Location });
        }

        /// <remarks>
        /// There does not seem to be an API for Windows services to specify the restart behavior.
        /// OnStop does not catch all exit methods (such as system critical process or unhandled OS error which generates pop-up dialog).
        /// </remarks>
        private static void SetRecoveryOptions_RestartOnFail(string serviceName)
        {
            int exitCode;

            using (Process process = new Process())
            {
                ProcessStartInfo startInfo = process.StartInfo;
                // reset= 86400 clears the failure count after one day; the actions restart after
                // 10 s, 60 s and 300 s for the first, second and third failure.
                startInfo.FileName = "sc";
                startInfo.WindowStyle = ProcessWindowStyle.Hidden;

                // The 'sc' tool wants to have spaces after the equals signs, without spaces nothing is set.
                startInfo.Arguments = string.Format("failure {0} reset= 86400 actions= restart/10000/restart/60000/restart/300000", "\"" + serviceName + "\"");

                process.Start();
                process.WaitForExit();
                exitCode = process.ExitCode;
                process.Close();
            }

            // A nonzero exit code means sc set nothing; callers catch this exception.
            if (exitCode != 0)
            {
                throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// Changes the path of the program that runs when the specified service starts.
        /// </summary>
        /// <remarks>
        /// Use this method after you have upgraded the program. If the user has already installed
        /// the service, the service will need to be repointed to the new location.
        /// </remarks>
        private static void SetServiceProgramName(string serviceName, string pathToExe)
        {
            int exitCode;

            using (Process process = new Process())
            {
                ProcessStartInfo startInfo = process.StartInfo;
                // binPath becomes "\"C:\Some Dir\app.exe\"", and command-line parsing turns \"
                // into a quote, so sc stores the path inside quotes and a space in it does not
                // split the path.
                startInfo.FileName = "sc";
                startInfo.WindowStyle = ProcessWindowStyle.Hidden;

                // The 'sc' tool wants to have spaces after the equals signs, without spaces nothing is set.
                startInfo.Arguments = string.Format("config {0} binPath= {1}", "\"" + serviceName + "\"", "\"\\\"" + pathToExe + "\\\"\"");

                process.Start();
                process.WaitForExit();
                exitCode = process.ExitCode;
                process.Close();
            }

            if (exitCode != 0)
            {
                throw new InvalidOperationException();
            }
        }
    }
}
