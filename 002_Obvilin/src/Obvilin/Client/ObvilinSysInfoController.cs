using System;
using System.IO;
using System.Linq;
using System.Management;
using System.ServiceProcess;
using System.Text;
using System.Text.RegularExpressions;

namespace Obvilin.Client
{
    /// <summary>
    /// What the IPsec blocking provider needs to know about the machine: whether the IPsec policy
    /// agent runs, which firewall products are present, and what an exported IPsec policy holds.
    /// </summary>
    internal static class ObvilinSysInfoController
    {
        public enum FirewallInfo
        {
            NoFirewall,
            OnlyWindowsFirewall,
            HasFirewall,
        }

        /// <summary>
        /// True when the IPsec Policy Agent service runs; without it no IPsec policy is applied.
        /// </summary>
        public static bool IsFirewallServiceRunning()
        {
            using (var service = new ServiceController("PolicyAgent"))
            {
                return service.Status == ServiceControllerStatus.Running;
            }
        }

        /// <summary>
        /// HasFirewall when Security Center lists a firewall product, OnlyWindowsFirewall when only
        /// the Windows firewall service runs, NoFirewall otherwise.
        /// </summary>
        public static FirewallInfo GetFirewallInfo()
        {
            try
            {
                using (var searcher = new ManagementObjectSearcher(@"root\SecurityCenter", "SELECT * FROM FirewallProduct"))
                {
                    if (searcher.Get().Count > 0)
                        return FirewallInfo.HasFirewall;
                }
            }
            catch (ManagementException)
            {
                // Servers have no Security Center namespace; only the Windows firewall is looked at.
            }
            using (var service = new ServiceController("SharedAccess"))
            {
                return service.Status == ServiceControllerStatus.Running ? FirewallInfo.OnlyWindowsFirewall : FirewallInfo.NoFirewall;
            }
        }

        /// <summary>
        /// Reads an exported IPsec policy store: whether Obvilin's policy is in it, and the names of
        /// Obvilin's filter lists in it (null when there are none).
        /// </summary>
        public static Tuple<bool, string[]> AnalyzeExportedPolicy(string exportedPolicyPath)
        {
            string text = Encoding.Unicode.GetString(File.ReadAllBytes(exportedPolicyPath));
            bool hasPolicy = text.Contains(IPSecConfigurator.obvilinPolicyName);
            string[] filterlists = Regex.Matches(text, Regex.Escape(IPSecConfigurator.obvilinFilterlistNamePrefix) + "[^\0]*")
                .Cast<Match>().Select(m => m.Value).Distinct().ToArray();
            return Tuple.Create(hasPolicy, filterlists.Length == 0 ? null : filterlists);
        }
    }
}
