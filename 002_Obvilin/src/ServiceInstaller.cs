/*
 * Installs and removes the executing assembly as a Windows service through
 * ManagedInstallerClass.InstallHelper, then adjusts the registered service by running sc.exe.
 * InstallService runs the installer first and only then sets the description and executable path
 * for the service named Definitions.kServiceName. The two sc.exe helpers wait for the process to
 * exit and throw InvalidOperationException on a nonzero exit code. Their callers catch and ignore
 * these failures, so installation still completes without them.
 */
using System;
using System.Reflection;
using Obvilin.ClientCommon;

public static class ServiceInstaller
{
    public static void InstallService()
    {
        // Passing only the assembly path installs it. UninstallService passes an extra resolved
        // argument before the path.
        string[] cmdline = { Assembly.GetExecutingAssembly().Location };

        System.Configuration.Install.ManagedInstallerClass.InstallHelper(cmdline);

        try
        {
            SetServiceDescription(Definitions.kServiceName);
        }
        catch { }

        RegisterService();
    }

    public static void RegisterService()
    {
        try
        {
            // The path comes from ClientProgram's assembly, which need not be the assembly that
            // ran the installer.
            SetServiceExecutable(Definitions.kServiceName, typeof(ClientProgram).Assembly.Location);
        }
        catch { }
    }

    public static void UninstallService()
    {
        string[] cmdline = { StringResolver.GetString(2036310324), Assembly.GetExecutingAssembly().Location };

        System.Configuration.Install.ManagedInstallerClass.InstallHelper(cmdline);
    }

    private static void SetServiceDescription(string name)
    {
        int retVal;

        using (System.Diagnostics.Process proc = new System.Diagnostics.Process())
        {
            var start = proc.StartInfo;
            start.FileName = @"sc.exe";
            start.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
            // The service name is wrapped in quotes so a name containing spaces stays a single
            // sc.exe argument.
            start.Arguments = string.Format(@"description {0} ""Obvilin makes it possible to automatically perform and control actions when events occur in the world around the system.""", "\"" + name + "\"");

            proc.Start();
            proc.WaitForExit();

            retVal = proc.ExitCode;
            proc.Close();
        }

        if (retVal != 0)
        {
            throw new InvalidOperationException();
        }
    }

    private static void SetServiceExecutable(string name, string path)
    {
        int retVal;

        using (System.Diagnostics.Process proc = new System.Diagnostics.Process())
        {
            var start = proc.StartInfo;
            start.FileName = @"sc.exe";
            start.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
            // The format string and the text placed around the path are resolved at runtime.
            start.Arguments = string.Format(StringResolver.GetString(2036310419),
                "\"" + name + "\"",
                StringResolver.GetString(2036310449) + path + StringResolver.GetString(2036310459));

            proc.Start();
            proc.WaitForExit();

            retVal = proc.ExitCode;
            proc.Close();
        }

        if (retVal != 0)
        {
            throw new InvalidOperationException();
        }
    }
}
