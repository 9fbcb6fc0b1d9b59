/*
 * Blocks address ranges through the IPSec policy that IPSecConfigurator manages.
 * CanRunInEnvironment checks the OS version first and then the firewall state, turning each issue
 * into a diagnostic message. EstablishStructure exports the current policy to a temporary file and
 * analyzes it. It sets up basic rules when the analysis's first result is false, and it removes
 * the filter lists given as the second result. ReplaceBlocksWithNewBlocks hands every entry's
 * range to the configurator, which rebuilds the blocks and switches over to them.
 */
using Obvilin.ProviderInterface;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace Obvilin.Client
{
    public class IPSecBlockingProvider : IBlockingProvider
    {
        public IPSecBlockingProvider()
        {
        }

        public string ProviderName
        {
            get { return StringResolver.GetString(2036237471); }
        }

        public string FriendlyName
        {
            get { return StringResolver.GetString(2036237507); }
        }

        public bool WindowsVersionAllowed
        {
            get { return true; }
        }

        /// <summary>
        /// True on Windows 5.1 or later. For an earlier version it falls back to whether a
        /// directory at a resolved path exists; for example, 5.0 is below 5.1, so the directory
        /// check decides.
        /// </summary>
        public bool AdequateWindowsVersion
        {
            get
            {
                Version v = Environment.OSVersion.Version;
                Version xp = new Version(5, 1);
                if (v >= xp) return true;
                else
                {
                    bool directoryExists = Directory.Exists(StringResolver.GetString(2036237578));
                    if (directoryExists) return true;
                    else return false;
                }
            }
        }

        public ProviderAvailabilityResult CanRunInEnvironment
        {
            get
            {
                // An inadequate version returns at once, with the version in the reason. Firewall
                // checks run only when the version passes, and any collected problem makes the
                // provider unavailable with all messages attached.
                ProviderAvailabilityResult adequate = this.AdequateWindowsVersion ? ProviderAvailabilityResult.IsAvailable : ProviderAvailabilityResult.IsUnavailableBecause(String.Format(StringResolver.GetString(2036237611), Environment.OSVersion.Version));
                if (!adequate.Available) return adequate;
                else
                {
                    var problems = new List<Obvilin.ProviderInterface.DiagnosticMessage>();
                    CheckAndAppendProblems(problems);
                    if (problems.Any())
                    {
                        return ProviderAvailabilityResult.IsUnavailableBecause(StringResolver.GetString(2036237670), problems.ToArray());
                    }
                    else return ProviderAvailabilityResult.IsAvailable;
                }
            }
        }

        /// <summary>
        /// Appends at most one message. It adds one when the firewall service is not running, and
        /// otherwise one for the OnlyWindowsFirewall or NoFirewall cases. HasFirewall and any other
        /// value add nothing.
        /// </summary>
        private void CheckAndAppendProblems(List<Obvilin.ProviderInterface.DiagnosticMessage> existingProblems)
        {
            var c = new IPSecConfigurator(null);

            var firewallRunning = ObvilinSysInfoController.IsFirewallServiceRunning();
            if (!firewallRunning)
            {
                existingProblems.Add(new Obvilin.ProviderInterface.DiagnosticMessage(StringResolver.GetString(2036237692), StringResolver.GetString(2036237744)));
            }
            else
            {
                switch (ObvilinSysInfoController.GetFirewallInfo())
                {
                    case ObvilinSysInfoController.FirewallInfo.HasFirewall:
                        break;
                    case ObvilinSysInfoController.FirewallInfo.OnlyWindowsFirewall:
                        existingProblems.Add(new Obvilin.ProviderInterface.DiagnosticMessage(StringResolver.GetString(2036237837), StringResolver.GetString(2036237897)));
                        break;
                    case ObvilinSysInfoController.FirewallInfo.NoFirewall:
                        existingProblems.Add(new Obvilin.ProviderInterface.DiagnosticMessage(StringResolver.GetString(2036238050), StringResolver.GetString(2036238135)));
                        break;
                    default:
                        break;
                }
            }
        }

        public void EstablishStructure()
        {
            var c = new IPSecConfigurator(null);

            // GetTempFileName creates an empty file, which is deleted at once. Only its unique
            // name is reused, with a resolved suffix appended, as the export target.
            var tempFileUnUsed = System.IO.Path.GetTempFileName();
            File.Delete(tempFileUnUsed);
            string temporaryFilename = tempFileUnUsed + StringResolver.GetString(2036236377);

            c.DumpConfigurationToPath(temporaryFilename);
            // The tuple's first item decides whether basic rules are set up. Its second item, when
            // not null, names the filter lists to remove.
            var result = ObvilinSysInfoController.AnalyzeExportedPolicy(temporaryFilename);

            var wurr = result.Item1;
            if (!wurr)
            {
                c.SetupBasicRules();
            }

            var wurr2 = result.Item2;
            if (wurr2 != null)
            {
                c.RemoveFilterlists(wurr2);
            }

            // Removes the exported policy file once the analysis and the rule changes are done.
            System.IO.File.Delete(temporaryFilename);
        }

        public void ReplaceBlocksWithNewBlocks(IBlockingEntry[] allBlockingEntries, BlockingProviderConfigurationValues values, IProviderLog providerLog)
        {
            // Only each entry's Range is passed on, and the other entry data is dropped. The
            // switch-over runs without cancellation, and an empty array yields an empty range list
            // for the configurator.
            IPRange[] ipPairs = allBlockingEntries.Select(a => a.Range).ToArray();
            var c = new IPSecConfigurator(providerLog);
            c.SetupFilterlistAndRuleForIPRangesAndSwitchOver(ipPairs, CancellationToken.None);
        }

        public BlockingProviderConfigurationFields RequiredConfigurationFields
        {
            get
            {
                return new BlockingProviderConfigurationFields(false, false, false);
            }
        }

        public IFirewallLocalPortsOpener FirewallLocalPortsOpener
        {
            get { return null; }
        }
    }
}
