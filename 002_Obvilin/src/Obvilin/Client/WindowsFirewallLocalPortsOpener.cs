using System;
using System.Collections.Generic;
using System.Linq;

namespace Obvilin.Client {
	/// <summary>
	/// Can <em>open up and register Obvilin-related ports and firewall exceptions</em>.
	/// </summary>
	public class WindowsFirewallLocalPortsOpener : Obvilin.ProviderInterface.IFirewallLocalPortsOpener {
		static readonly WindowsFirewallLocalPortsOpener _instance = new WindowsFirewallLocalPortsOpener();
		internal static WindowsFirewallLocalPortsOpener Instance {
			get { return _instance; }
		}

		#region Constructor(s)
		public WindowsFirewallLocalPortsOpener() {

		}
		#endregion

		/// <summary>
		/// The COM probe runs once on first access, and its result is cached for the instance's
		/// lifetime.
		/// </summary>
		readonly Lazy<bool> _canOpenPortsLazy = new Lazy<bool>(InitializeCanOpenPorts);

		public bool CanOpenPorts {
			get { return _canOpenPortsLazy.Value; }
		}

		/// <summary>
		/// Attempts to ascertain whether we have permission and ability to open ports on the computer (run the Windows Firewall COM API to add exceptions!)
		/// </summary>
		/// <returns>True iff it appears we can successfully call <see cref="TryOpenPorts"/></returns>
		static bool InitializeCanOpenPorts() {
			bool foundNoFundamentalProblems = true;

			try {
				// Get a handle to an object that represents window's firewall
				NetFwTypeLib.INetFwPolicy2 fwPolicy2 = (NetFwTypeLib.INetFwPolicy2)Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FwPolicy2"));

				// Reading the rule count forces a real call, so a missing permission surfaces here
				// rather than later.
				NetFwTypeLib.INetFwRules currentRules = fwPolicy2.Rules;
				int rulesCount = currentRules.Count;

			} catch {
				// Possible situation: No permission to call this API (not admin). Or could be anything else...
				foundNoFundamentalProblems = false;
			}
			return foundNoFundamentalProblems;
		}

		public bool TryOpenPorts(IEnumerable<ProviderInterface.FirewallOpening> openings) {
			NetFwTypeLib.INetFwPolicy2 fwPolicy2 = (NetFwTypeLib.INetFwPolicy2)Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FwPolicy2"));

			Dictionary<string, ProviderInterface.FirewallOpening> zzz =
				openings.ToDictionary(fo => fo.Reason, StringComparer.InvariantCultureIgnoreCase);

			// Ports are sorted so that the string compares equal to the one already stored, e.g.
			// {443, 80} becomes "80,443".
			Func<ushort[], string> joinPorts = ports => string.Join(",", ports.OrderBy(x=>x));

			foreach (NetFwTypeLib.INetFwRule rule in fwPolicy2.Rules.Cast<NetFwTypeLib.INetFwRule>().ToList()) {
				if (rule.Grouping == "Obvilin") {
					if (rule.Name.StartsWith("Obvilin functionality - ")) {
						// Replace removes every occurrence of the prefix, not only the leading
						// one.
						string reason = rule.Name.Replace("Obvilin functionality - ", "");
						ProviderInterface.FirewallOpening openingInfo;
						if (zzz.TryGetValue(reason, out openingInfo)) {
							// Check whether the settings is not already PERFECT
							{
								string desiredLocalPorts = joinPorts(openingInfo.PortNumbers);
								string currentLocalPorts = rule.LocalPorts;
								System.Net.Sockets.ProtocolType desiredProtocolType = openingInfo.ProtocolType;
								// 6 and 17 are the IANA protocol numbers for TCP and UDP; anything
								// else maps to IP, which matches a desired protocol of "any".
								System.Net.Sockets.ProtocolType currentProtocolType = rule.Protocol == 6 /*tcp*/ ? System.Net.Sockets.ProtocolType.Tcp : rule.Protocol == 17 /*udp*/ ? System.Net.Sockets.ProtocolType.Udp : System.Net.Sockets.ProtocolType.IP;
								NetFwTypeLib.NET_FW_ACTION_ desiredActionType = NetFwTypeLib.NET_FW_ACTION_.NET_FW_ACTION_ALLOW;
								NetFwTypeLib.NET_FW_ACTION_ actualActionType = rule.Action;

								if (desiredLocalPorts != currentLocalPorts || desiredProtocolType != currentProtocolType || desiredActionType != actualActionType) {
									// The setting is OUTDATED

									rule.LocalPorts = desiredLocalPorts;
									rule.Protocol = openingInfo.ProtocolType == System.Net.Sockets.ProtocolType.Udp ? (int)NetFwTypeLib.NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_UDP
										: openingInfo.ProtocolType == System.Net.Sockets.ProtocolType.Tcp ? (int)NetFwTypeLib.NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_TCP : 256 /*"Any"*/;
									rule.Action = desiredActionType;
								}
							}


							// Do not add the port to the outdated set (and add it later)
							zzz.Remove(reason);
						} else {
							// Obvilin rules whose reason is no longer requested are deleted by
							// name; any rules sharing that name are removed as well.
							fwPolicy2.Rules.Remove(rule.Name);
						}
					}
				}
			}

			foreach (ProviderInterface.FirewallOpening opening in zzz.Values) {
				NetFwTypeLib.INetFwRule rule = (NetFwTypeLib.INetFwRule)Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FWRule"));
				string name = "Obvilin functionality - " + opening.Reason;

				rule.Name = name;
				rule.Description = "This rule supports Obvilin functionality.";
				rule.Grouping = "Obvilin";
				rule.Action = NetFwTypeLib.NET_FW_ACTION_.NET_FW_ACTION_ALLOW;
				// New rules are always inbound; updates above change only ports, protocol and
				// action, never direction.
				rule.Direction = NetFwTypeLib.NET_FW_RULE_DIRECTION_.NET_FW_RULE_DIR_IN;
				rule.Protocol = opening.ProtocolType == System.Net.Sockets.ProtocolType.Udp ? (int)NetFwTypeLib.NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_UDP
					: opening.ProtocolType == System.Net.Sockets.ProtocolType.Tcp ? (int)NetFwTypeLib.NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_TCP : 256 /*"Any"*/;
				string portsStr = joinPorts(opening.PortNumbers);
				rule.LocalPorts = portsStr;
				rule.Enabled = true;
				rule.InterfaceTypes = "All";
				fwPolicy2.Rules.Add(rule);
			}

			// Always reports success; COM failures surface as exceptions instead.
			bool success = true;
			return success;
		}
	}
}
