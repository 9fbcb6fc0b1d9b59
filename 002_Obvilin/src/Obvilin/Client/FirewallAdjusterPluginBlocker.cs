/*
 * Adapts a pluggable blocking provider to the base adjuster. Setup first tries to open local ports
 * through an optional opener, logging any failure and carrying on. It then records that the
 * provider was established, except for the dry-run provider, and asks the provider to build its
 * structure. Each install hands the ban list to the provider together with the latest stored
 * configuration values. Support is reported from the provider's own availability check.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Obvilin.ClientCommon;
using Obvilin.ProviderInterface;
using Obvilin.Service;
using BlockingProviderConfigurationValues = Obvilin.ProviderInterface.BlockingProviderConfigurationValues;

namespace Obvilin.Client
{
    internal class FirewallAdjusterPluginBlocker : FirewallAdjusterBase
    {
        readonly IBlockingProvider _provider;
        readonly IFirewallLocalPortsOpener _portsOpener;
        /// <summary>
        /// Stays null until ConfigurationValuesChanged is called; whatever is held at install time
        /// is passed to the provider unchanged.
        /// </summary>
        BlockingProviderConfigurationValues _values = null;

        public FirewallAdjusterPluginBlocker(IBlockingProvider provider, IFirewallLocalPortsOpener portsOpener)
        {
            _provider = provider;
            _portsOpener = portsOpener;
        }

        protected override string Name => _provider.FriendlyName;

        public void ConfigurationValuesChanged(BlockingProviderConfigurationValues values)
        {
            _values = values;
        }

        public override void EstablishStructure(IEnumerable<FirewallOpening> localMachineFirewallOpenings)
        {
            // A missing opener, or one that cannot open ports, skips this step; an exception is
            // only logged so the provider's structure is still established.
            if (_portsOpener != null && _portsOpener.CanOpenPorts)
                try
                {
                    _portsOpener.TryOpenPorts(localMachineFirewallOpenings);
                }
                catch (System.Exception e)
                {
                    wLog2.Log($"Could not open ports using ports opener {_portsOpener}: {e}", 5);
                }

            // The dry-run provider is left out of the record that BlockingProviderUninstall keeps.
            if ("com.obvilin.DryRun" != _provider.ProviderName)
                BlockingProviderUninstall.NoteEverEstablished(_provider);
            _provider.EstablishStructure();
        }

        protected override void CoreInstallRulesAndClearOldRules(BanInstruction[] banInstructions, CancellationToken cancellationToken, IProviderLog verboseLog)
        {
            _provider.ReplaceBlocksWithNewBlocks(banInstructions, _values, verboseLog);
        }

        public override void Dispose()
        {
            DisposeInner();
        }

        public override SupportResult GetSupport()
        {
            var avail = _provider.CanRunInEnvironment;
            if (avail.Available)
                return new SupportResult(Support.Supported, null);
            // Unavailable with some diagnostic messages gives Unsupported; unavailable with none
            // gives Unknown. The messages are passed on in both cases.
            return new SupportResult(avail.DiagnosticMessages.Any() ? Support.Unsupported : Support.Unknown, avail.DiagnosticMessages);
        }

        public override string SupportOrigin => _provider.FriendlyName;

        public string BlockingProviderName => _provider.ProviderName;

        public bool IsSameProviderTypeAs(FirewallAdjusterPluginBlocker firewallAdjuster)
        {
            if (firewallAdjuster == null)
                return false;
            // Compares the providers' runtime types, so two adjusters wrapping different instances
            // of one provider class count as the same.
            return _provider.GetType() == firewallAdjuster._provider.GetType();
        }
    }
}
