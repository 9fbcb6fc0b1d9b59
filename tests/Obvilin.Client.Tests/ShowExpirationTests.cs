using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Obvilin.Client.Tests
{
    // Obvilin.Client.exe /showexpiration as a process under Mono: Program.Main with the Windows stand-ins
    // (monostandins/: the WPF assemblies Program's types name; kernel32 GetVersionEx by dllmap).
    public class ShowExpirationTests
    {
        private static string Run(string prefix, out int exitCode)
        {
            var dir = Path.GetDirectoryName(typeof(ShowExpirationTests).Assembly.Location);
            var start = new ProcessStartInfo("/bin/sh", "-c \"" + prefix + "mono Obvilin.Client.exe /showexpiration\"")
            {
                WorkingDirectory = dir,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            start.EnvironmentVariables["MONO_PATH"] = Path.Combine(dir, "monostandins");
            using (var process = Process.Start(start))
            {
                var output = process.StandardOutput.ReadToEnd();
                process.StandardError.ReadToEnd();
                process.WaitForExit();
                exitCode = process.ExitCode;
                return output;
            }
        }

        [Fact]
        public void PrintsVersionAndThatTheBuildNeverExpires()
        {
            int exitCode;
            var output = Run("setarch $(uname -m) --uname-2.6 ", out exitCode);

            Assert.Equal(0, exitCode);
            var version = typeof(Universe).Assembly.GetName().Version;
            Assert.Equal("Obvilin v" + version + "\nExpires: Never\n", output.Replace("\r", ""));
        }

        [Fact]
        public void Server2003BuildStopsOnANewerWindows()
        {
            int exitCode;
            var output = Run("", out exitCode);

            Assert.Contains("intended for Windows Server 2003 and 2003 R2", output);
            Assert.DoesNotContain("Expires", output);
        }
    }
}
