namespace Obvilin.Client
{
    /// <summary>
    /// Names and texts of the Windows Firewall blocking provider: the firewall's COM ProgIDs, the
    /// rule group and interface-type values it writes, and its messages.
    /// </summary>
    internal static class xDetectorClientStrings
    {
        public const string FirewallPolicy2 = "HNetCfg.FwPolicy2";
        public const string FirewallPolicyManager = "HNetCfg.FwProducts";
        public const string Rule = "HNetCfg.FWRule";
        public const string AllInterfaces = "All";
        public const string ObvilinFirewallRuleGroupName = "Obvilin";

        public const string WindowsFirewallProviderName = "com.obvilin.WindowsFirewall";
        public const string WindowsFirewallProviderFriendlyName = "Windows Firewall";
        public const string WindowsFirewallIncompatibleWindowsVersion = "Windows Firewall blocking needs Windows Vista or Windows Server 2008 or newer.";
        public const string WindowsFirewallInterferringFirewalls = "Another firewall product or setting interferes with Windows Firewall.";

        public const string FirewallExplanationPre = "Another product (";
        public const string FirewallClaimsApp = ", ";
        public const string FirewallHasActiveRules = ") has taken over the firewall rules";
        public const string FirewallExplanationPost = ", so rules added to Windows Firewall have no effect.";
        public const string ConfusingFirewallSettings = "Turn off the other product's firewall, or use another blocking provider.";
        public const string FirewallOffExplanation = "Windows Firewall is off in every active network profile, so its rules have no effect.";
        public const string FirewallIsOff = "Turn Windows Firewall on for the active network profiles.";
        public const string FirewallFailedToCheckLiveness = "Whether Windows Firewall is on could not be checked.";
        public const string UnableToCheckWindowsFirewalls = "Check the Windows Firewall settings by hand.";
    }
}
