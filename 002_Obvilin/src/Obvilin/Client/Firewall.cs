/*
 * Checks whether the machine can host IPSec-based blocking, prepares the base IPSec policy, and
 * installs rules for banned IP ranges. GetSupport runs a version check, then an IPSec availability
 * check, then a firewall status check, and maps the warnings it collects to a support level.
 * EstablishStructure exports the current policy to a temporary file and analyzes it to decide
 * whether to create basic rules and which old filter lists to remove. Rule installation hands the
 * ranges to a fresh IPSecConfigurator on each call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Obvilin;
using Obvilin.Client.LocalDatabase;
using Obvilin.Client.Repository;
using System.IO;

#pragma warning disable 1591

namespace Obvilin.Client
{
    internal class FirewallAdjuster2003 : FirewallAdjusterBase
    {
        public FirewallAdjuster2003()
        {
        }

        /// <summary>
        /// True for OS versions from 5.1 up to but not including 6.0, or otherwise when the
        /// SysWOW64 directory exists on drive C; any other case is false.
        /// </summary>
        public bool AdequateWindowsVersion
        {
            get 
            {
                {
                    Version osversion = Environment.OSVersion.Version;
                    if (osversion >= new Version("5.1")
                        && osversion < new Version("6.0"))
                    {
                        return true;
                    }
                    else if (Directory.Exists(@"C:\Windows\SysWOW64"))
                    {
                        return true;
                    }
                    return false;
                }
            }
        }

        public override void EstablishStructure(IEnumerable<Obvilin.ProviderInterface.FirewallOpening> localMachineFirewallOpenings)
        {
            // A null log is passed here, so this setup step gets no verbose logging, unlike rule
            // installation.
            IPSecConfigurator daemon = new IPSecConfigurator(null);

            // GetTempFileName returns a unique path, and ".log" is appended to it to form the
            // export target.
            string tempFile = System.IO.Path.GetTempFileName() + ".log";
            daemon.DumpConfigurationToPath(tempFile);
            // Item1 tells whether the needed basic rules already exist, and Item2 holds the names
            // of old filter lists, or null when there are none.
            Tuple<bool, string[]> oldPairOfRulesNames = ObvilinSysInfoController.AnalyzeExportedPolicy(tempFile);
            bool change = oldPairOfRulesNames.Item1;
            if (!change)
            {
                // Basic rules are created only when the analysis reports they are absent, so
                // running this again does not duplicate them.
                daemon.SetupBasicRules();
            }

            string[] rulesNames = oldPairOfRulesNames.Item2;
            if (rulesNames != null)
            {
                // Old filter lists are removed after the basic rules are in place.
                daemon.RemoveFilterlists(rulesNames);
            }
        }

        protected override void CoreInstallRulesAndClearOldRules(BanInstruction[] banInstructions,
            System.Threading.CancellationToken cancellationToken,
            Obvilin.ProviderInterface.IProviderLog verboseLog)
        {
            // Only the IP range of each instruction is used; the other fields of a BanInstruction
            // play no part here.
            Obvilin.ProviderInterface.IPRange[] positions = banInstructions.Select(
                (bi) => bi.IPRange
                ).ToArray();

            IPSecConfigurator daemon = new IPSecConfigurator(verboseLog);
            // The configurator builds the filter list and rule for all ranges and switches over to
            // them, and it receives the token so it can be cancelled.
            daemon.SetupFilterlistAndRuleForIPRangesAndSwitchOver(positions, cancellationToken);
        }

        public override void Dispose()
        {
            // Delegates to DisposeInner from the base class.
            DisposeInner();
        }

        public override SupportResult GetSupport()
        {
            List<Obvilin.ProviderInterface.DiagnosticMessage> warnings = new List<Obvilin.ProviderInterface.DiagnosticMessage>();

            // The version check comes first and returns Unavailable at once with a single warning,
            // so the IPSec and firewall checks are skipped.
            if (!this.AdequateWindowsVersion)
            {
                warnings.Add(new Obvilin.ProviderInterface.DiagnosticMessage(string.Format("This does not exist for Windows XP (malicious software are abusing this program's technique (Winlogon. registry hive)). Your operating system version is: {0}", Environment.OSVersion.Version)));
                return new SupportResult(Support.Unavailable, warnings);
            }

            IPSecConfigurator daemon = new IPSecConfigurator(null);
            // The firewall status is consulted only when IPSec support is available, so at most
            // one of these two kinds of warning is added.
            bool synergyStatus = daemon.CheckIPSecSupportAvailable();
            if (!synergyStatus)
            {
                warnings.Add(new Obvilin.ProviderInterface.DiagnosticMessage("The \"Windows Firewall: Allow Local Port Exceptions\" policy has been abolished.",
                    "This can be fixed via Local Security Policy PolicyChanges. Configure as enabled."));
            }
            else
            {
                ObvilinSysInfoController.FirewallInfo firewallStatus = ObvilinSysInfoController.GetFirewallInfo();
                switch (firewallStatus)
                {
                    // HasFirewall, like any unlisted value, adds no warning.
                    case ObvilinSysInfoController.FirewallInfo.HasFirewall:
                        break;

                    case ObvilinSysInfoController.FirewallInfo.NoFirewall:
                        warnings.Add(new Obvilin.ProviderInterface.DiagnosticMessage("Firewall is turned off.",
                            "This can be fixed via firewall configurations."));
                        break;

                    case ObvilinSysInfoController.FirewallInfo.OnlyWindowsFirewall:
                        warnings.Add(new Obvilin.ProviderInterface.DiagnosticMessage("Firewall is turned on, but is not allowed to apply itself on PC's internet / local connection.",
                            "This can be fixed within Firewall Settings: \"File and Printer Sharing\" needs to be enabled on \"Work networks\". " +
                                    "(If you set your network location to HOME in Vista+, you can open the firewall settings with command wf.msc in control panel.)"));
                        break;

                    default:
                        break;
                }
            }
            // Any warning gives SupportedButNotConfigured, and no warnings at all gives Supported.
            return new SupportResult(warnings.Any() ? Support.SupportedButNotConfigured : Support.Supported, warnings);
        }

        public override string SupportOrigin
        {
            get
            {
                return "[NOT COMPLETE, UNTESTED CODE!] Obvilin team's code: This can be fixed within Firewall Settings: \"File and Printer Sharing\" needs to be enabled on the work networks. " +
                                "(If you set your network location to HOME in Vista+, you can open the firewall settings with command wf.msc in control panel.)";
            }
        }
    }
}

namespace Obvilin.Client
{
    /// <summary>
    /// An immutable warning with an optional suggested fix, which stays null when none is given.
    /// </summary>
    [Serializable]
    public sealed class DiagnosticMessage
    {
        private readonly string _warning;
        private readonly string _fix;

        public DiagnosticMessage(string warning, string fix = null)
        {
            _warning = warning;
            _fix = fix;
        }

        public string GetSuggestedfix()
        {
            return _fix;
        }

        public string GetWarning()
        {
            return _warning;
        }
    }
}
