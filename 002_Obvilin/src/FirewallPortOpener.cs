/*
 * Syncs Windows Firewall inbound allow rules with a list of requested port openings through the
 * HNetCfg COM firewall policy. CanOpenPorts probes once, on first use, whether the rule collection
 * can be read. TryOpenPorts walks the existing rules in the "Obvilin" group and corrects each rule
 * whose name matches a requested reason. It deletes group rules that match no reason, then adds
 * rules for the reasons that are left. TryOpenPorts has no try/catch, so COM failures propagate to
 * its caller.
 */
using NetFwTypeLib;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Reactive.Linq;

using Obvilin.ProviderInterface;

public sealed class FirewallPortOpener : IFirewallLocalPortsOpener {

    /// <summary>
    /// The probe runs only when CanOpenPorts is first read, and its result is kept for the lifetime
    /// of this instance.
    /// </summary>
    private readonly Lazy<bool> _canOpenLocalPortsInWindowsFirewall;

    /// <summary>
    /// GetInstance returns this shared instance, but the public constructor still allows separate
    /// instances, each with its own cached probe.
    /// </summary>
    private static readonly FirewallPortOpener _instance = new FirewallPortOpener();

    public FirewallPortOpener() {
        this._canOpenLocalPortsInWindowsFirewall = new Lazy<bool>(HasAccessToOpenLocalPorts);
    }

    internal static FirewallPortOpener GetInstance() {
        return _instance;
    }

    public bool CanOpenPorts { get { return this._canOpenLocalPortsInWindowsFirewall.Value; } }

    /// <summary>
    /// Access is judged by whether the policy object can be created and its rule count read. Any
    /// exception, including one from a ProgID that cannot be resolved, yields false.
    /// </summary>
    private static bool HasAccessToOpenLocalPorts() {
        bool result = true;

        try {
            INetFwPolicy2 firewall = (INetFwPolicy2)Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FwPolicy2"));
            INetFwRules rules = firewall.Rules;
            int count = rules.Count;
        }
        catch {
            result = false;
        }

        return result;
    }

    public bool TryOpenPorts(IEnumerable<FirewallOpening> openings) {
        INetFwPolicy2 firewall = (INetFwPolicy2)Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FwPolicy2"));

        // Reasons are keys compared case-insensitively, and duplicate reasons make ToDictionary
        // throw. Entries are removed as matching rules are found, so what remains afterwards is
        // what must be created.
        IDictionary<string, FirewallOpening> openingsToCreate = openings.ToDictionary(o => o.Reason, StringComparer.InvariantCultureIgnoreCase);
        // Ports are sorted and comma-joined, so {443, 80} becomes "80,443". The same string
        // results whatever order the caller used.
        Func<ushort[], string> compressPortsToString = x => {
            string separator = ",";
            return string.Join(separator, x.OrderBy(p => p));
        };

        // ToList snapshots the rules, so removing rules inside the loop does not change the
        // sequence being enumerated.
        foreach (INetFwRule rule in firewall.Rules.Cast<INetFwRule>().ToList()) {
            if (rule.Grouping == "Obvilin") {
                if (rule.Name.StartsWith("Open local ports for ")) {
                    // The prefix is stripped to recover the reason, so "Open local ports for Web"
                    // gives "Web".
                    string reason = rule.Name.Replace("Open local ports for ", string.Empty);

                    FirewallOpening openingToCreate;
                    if (openingsToCreate.TryGetValue(reason, out openingToCreate)) {
                        // Make sure that the rule is exactly right
                        string builtLocalPorts = compressPortsToString(openingToCreate.PortNumbers);
                        string localPorts = rule.LocalPorts;
                        ProtocolType builtProtocolType = openingToCreate.ProtocolType;
                        // Protocol numbers other than TCP and UDP are treated as IP, which is how
                        // an any-protocol rule is compared.
                        ProtocolType protocolType = rule.Protocol == (int)ProtocolType.Tcp ? ProtocolType.Tcp :
                                                    rule.Protocol == (int)ProtocolType.Udp ? ProtocolType.Udp :
                                                    ProtocolType.IP;
                        NET_FW_ACTION_ builtAction = NET_FW_ACTION_.NET_FW_ACTION_ALLOW;
                        NET_FW_ACTION_ action = rule.Action;

                        // The rule is rewritten only when ports, protocol or action differ.
                        // Direction, enabled state and interface types are not checked.
                        if (builtLocalPorts != localPorts || builtProtocolType != protocolType || builtAction != action) {
                            rule.LocalPorts = builtLocalPorts;
                            // Openings that are neither TCP nor UDP are written as 256, the
                            // firewall API's any-protocol value.
                            rule.Protocol = openingToCreate.ProtocolType == ProtocolType.Udp ? (int)ProtocolType.Udp :
                                                                      openingToCreate.ProtocolType == ProtocolType.Tcp ? (int)ProtocolType.Tcp :
                                                                      256;
                            rule.Action = builtAction;
                        }

                        // Removing the entry stops the creation loop from adding a duplicate rule.
                        openingsToCreate.Remove(reason);
                    }
                    else {
                        // Group rules whose reason was not requested are deleted by name.
                        firewall.Rules.Remove(rule.Name);
                    }
                }
            }
        }

        foreach (FirewallOpening openingToCreate in openingsToCreate.Values) {
            INetFwRule rule = (INetFwRule)Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FWRule"));
            // The shared prefix and group let later calls recognise this rule again.
            string ruleName = "Open local ports for " + openingToCreate.Reason;
            rule.Name = ruleName;
            rule.Description = "You can't delete or edit this rule.";
            rule.Grouping = "Obvilin";
            rule.Action = NET_FW_ACTION_.NET_FW_ACTION_ALLOW;
            rule.Direction = NET_FW_RULE_DIRECTION_.NET_FW_RULE_DIR_IN;
            rule.Protocol = openingToCreate.ProtocolType == ProtocolType.Udp ? (int)ProtocolType.Udp :
                                  openingToCreate.ProtocolType == ProtocolType.Tcp ? (int)ProtocolType.Tcp :
                                  256;
            string localPorts = compressPortsToString(openingToCreate.PortNumbers);
            rule.LocalPorts = localPorts;
            rule.Enabled = true;
            rule.InterfaceTypes = "All";
            firewall.Rules.Add(rule);
        }

        // The result is true whenever the method completes, because failures surface only as
        // exceptions.
        return true;
    }

}
