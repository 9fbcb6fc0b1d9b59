using System;
using System.Collections.Generic;
using System.Linq;

namespace Obvilin.ProviderInterface
{
    public interface IProviderLog
    {
        void Log(string log, bool important);
    }

    [Serializable]
    public sealed class DiagnosticMessage
    {
        public DiagnosticMessage(string warning, string fix = null)
        {
            Warning = warning;
            Fix = fix;
        }

        public string Warning { get; private set; }
        public string Fix { get; private set; }
    }

    /// <summary>
    /// IsAvailable is one shared instance, so callers compare against it by reference.
    /// </summary>
    public sealed class ProviderAvailabilityResult
    {
        public static readonly ProviderAvailabilityResult IsAvailable = new ProviderAvailabilityResult(null, new DiagnosticMessage[0]);

        private ProviderAvailabilityResult(string reason, DiagnosticMessage[] diagnosticMessages)
        {
            UnavailableBecause = reason;
            DiagnosticMessages = diagnosticMessages ?? new DiagnosticMessage[0];
        }

        public static ProviderAvailabilityResult IsUnavailableBecause(string reason, params DiagnosticMessage[] diagnosticMessages)
        {
            return new ProviderAvailabilityResult(reason, diagnosticMessages);
        }

        public bool Available { get { return ReferenceEquals(this, IsAvailable); } }
        public string UnavailableBecause { get; private set; }
        public DiagnosticMessage[] DiagnosticMessages { get; private set; }
    }

    public interface IBlockingEntry
    {
        IPRange Range { get; }
        DateTime? BlockEndDateUTC { get; }
    }

    public sealed class BlockingProviderConfigurationFields
    {
        public BlockingProviderConfigurationFields(bool needsHost, bool needsUser, bool needsPassword)
        {
            NeedsHost = needsHost;
            NeedsUser = needsUser;
            NeedsPassword = needsPassword;
        }

        public bool NeedsHost { get; private set; }
        public bool NeedsUser { get; private set; }
        public bool NeedsPassword { get; private set; }
    }

    public sealed class BlockingProviderConfigurationValues
    {
        public string Host { get; set; }
        public string User { get; set; }
        public string Password { get; set; }
    }

    public interface IBlockingProvider
    {
        string ProviderName { get; }
        string FriendlyName { get; }
        bool WindowsVersionAllowed { get; }
        ProviderAvailabilityResult CanRunInEnvironment { get; }
        void EstablishStructure();
        void ReplaceBlocksWithNewBlocks(IBlockingEntry[] blockingEntries, BlockingProviderConfigurationValues values, IProviderLog providerLog);
        BlockingProviderConfigurationFields RequiredConfigurationFields { get; }
        IFirewallLocalPortsOpener FirewallLocalPortsOpener { get; }
    }

    public interface IFirewallLocalPortsOpener
    {
        bool CanOpenPorts { get; }
        bool TryOpenPorts(IEnumerable<FirewallOpening> openings);
    }

    /// <summary>
    /// Local ports that must stay open in the firewall, under a reason that names the rule.
    /// </summary>
    [Serializable]
    public sealed class FirewallOpening
    {
        public FirewallOpening(string reason, System.Net.Sockets.ProtocolType protocolType, params ushort[] portNumbers)
        {
            Reason = reason;
            ProtocolType = protocolType;
            PortNumbers = portNumbers;
        }

        public string Reason { get; private set; }
        public System.Net.Sockets.ProtocolType ProtocolType { get; private set; }
        public ushort[] PortNumbers { get; private set; }
    }

    public interface IBlacklistListener
    {
        void SetBlacklist(BlacklistProviderBlockEntry[] entries);
    }

    public interface IBlacklistBlockProvider
    {
        string ProviderName { get; }
        string FriendlyProviderName { get; }
        bool CanRunInEnvironment { get; }
        void Start(IBlacklistListener listener);
    }

    [Serializable]
    public sealed class BlacklistProviderBlockEntry
    {
        public BlacklistProviderBlockEntry(IPRange range, string description)
        {
            Range = range;
            Description = description;
        }

        public IPRange Range { get; private set; }
        public string Description { get; private set; }
    }
}
