/*
 * Implements the blocking provider interface without touching the system. It reports itself as
 * allowed and available in every environment, asks for no configuration fields and exposes no port
 * opener. Its setup and block-replacement methods do nothing, so entries passed to it are
 * discarded.
 */
using Obvilin.ProviderInterface;

namespace Obvilin.Client
{
    public class DryRunBlockingProvider : IBlockingProvider
    {
        public DryRunBlockingProvider()
        {
        }

        public string ProviderName
        {
            get { return StringResolver.GetString(2036242575); }
        }

        public string FriendlyName
        {
            get { return StringResolver.GetString(2036242593); }
        }

        public bool WindowsVersionAllowed
        {
            get { return true; }
        }

        public ProviderAvailabilityResult CanRunInEnvironment
        {
            get
            {
                return ProviderAvailabilityResult.IsAvailable;
            }
        }

        public void EstablishStructure()
        {
        }

        /// <summary>
        /// Ignores all its arguments, null ones included, so the provider log never receives output
        /// from this provider.
        /// </summary>
        public void ReplaceBlocksWithNewBlocks(IBlockingEntry[] blockingEntries, BlockingProviderConfigurationValues values, IProviderLog providerLog)
        {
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
