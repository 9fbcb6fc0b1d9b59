using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows;

namespace Obvilin.ClientCommon.Core
{
    /// <summary>
    /// The Winlogon detector reads failed logons (event 4625) from the Security log, which Windows
    /// writes only while failure auditing of the "Logon" subcategory is on. This checks that
    /// setting and offers to turn it on.
    /// </summary>
    public static class AuditEventVerifier
    {
        /// <summary>
        /// The audit subcategory "Logon" (Logon/Logoff category).
        /// </summary>
        private static readonly Guid LogonSubcategory = new Guid("0CCE9215-69AE-11D9-BED3-505054503030");
        private const uint PolicyAuditEventFailure = 2;

        [StructLayout(LayoutKind.Sequential)]
        private struct AUDIT_POLICY_INFORMATION
        {
            public Guid AuditSubCategoryGuid;
            public uint AuditingInformation;
            public Guid AuditCategoryGuid;
        }

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool AuditQuerySystemPolicy(Guid[] pSubCategoryGuids, uint policyCount, out IntPtr ppAuditPolicy);

        [DllImport("advapi32.dll")]
        private static extern void AuditFree(IntPtr buffer);

        /// <summary>
        /// True only when the policy could be read and failure auditing is off; false when it is
        /// on or cannot be read (not Windows, or not allowed to read it).
        /// </summary>
        public static bool IsFailureDefinitelyNotSet
        {
            get
            {
                try
                {
                    IntPtr policy;
                    if (!AuditQuerySystemPolicy(new[] { LogonSubcategory }, 1, out policy))
                    {
                        return false;
                    }
                    try
                    {
                        var info = (AUDIT_POLICY_INFORMATION)Marshal.PtrToStructure(policy, typeof(AUDIT_POLICY_INFORMATION));
                        return (info.AuditingInformation & PolicyAuditEventFailure) == 0;
                    }
                    finally
                    {
                        AuditFree(policy);
                    }
                }
                catch (Exception ex)
                {
                    wLog2.Debug("Could not read the logon audit policy: " + ex.Message);
                    return false;
                }
            }
        }

        /// <summary>
        /// When rules are active and failure auditing is off, asks whether to turn it on and does
        /// so (auditpol, elevated). Returns whether it was turned on. Asked for by the user rather
        /// than displayedAutomatically, it also says when nothing needs doing.
        /// </summary>
        public static bool VerifyAuditPolicyIfAnyWinlogonDetectorRules(bool hasAnyActiveRules, Window window, bool displayedAutomatically)
        {
            if (!hasAnyActiveRules || !IsFailureDefinitelyNotSet)
            {
                if (!displayedAutomatically)
                {
                    MessageBox.Show(window, "Auditing of failed logons needs no change.", "Logon auditing", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                return false;
            }

            var answer = MessageBox.Show(window,
                "Windows does not record failed logons, so the logon rules cannot see them. Turn on auditing of failed logons now?",
                "Logon auditing", MessageBoxButton.YesNo, MessageBoxImage.Warning);
            if (answer != MessageBoxResult.Yes)
            {
                return false;
            }

            try
            {
                var startInfo = new ProcessStartInfo("auditpol.exe", "/set /subcategory:{" + LogonSubcategory.ToString().ToUpperInvariant() + "} /failure:enable")
                {
                    UseShellExecute = true,
                    Verb = "runas",
                    WindowStyle = ProcessWindowStyle.Hidden
                };
                using (var process = Process.Start(startInfo))
                {
                    process.WaitForExit();
                    return process.ExitCode == 0;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(window, "Auditing of failed logons could not be turned on: " + ex.Message, "Logon auditing", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
        }
    }
}
