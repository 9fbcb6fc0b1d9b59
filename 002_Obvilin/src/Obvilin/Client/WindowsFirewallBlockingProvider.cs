/*
 * Blocks remote address ranges through the Windows Firewall COM policy by keeping inbound block
 * rules in one named rule group. CanRunInEnvironment gates use on the OS version and on
 * CheckIfWindowsFirewallHasActiveProductOptions, which turns third-party control of the firewall,
 * a firewall that is off in every active profile, or a failed check into diagnostic messages.
 * EstablishStructure deletes selected rules of the group and saves their properties to an XML file
 * beside the assembly. ReplaceBlocksWithNewBlocks groups blocking entries by the first byte of
 * their range, reuses or creates one rule per group, and then deletes group rules that are no
 * longer needed.
 */
using Microsoft.Win32;
using NetFwTypeLib;
using Obvilin.ClientCommon;
using Obvilin.Common;
using Obvilin.ProviderInterface;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;
using System.Text;
using System.Xml.Linq;

namespace Obvilin.Client
{
    /// <summary>
    /// The class has no fields; each method opens its own INetFwPolicy2 through the ProgID, so no
    /// COM object is kept between calls.
    /// </summary>
    public class WindowsFirewallBlockingProvider : IBlockingProvider
    {
        /// <summary>
        /// Hands out the shared WindowsFirewallLocalPortsOpener instance instead of creating a new
        /// opener.
        /// </summary>
        public IFirewallLocalPortsOpener FirewallLocalPortsOpener
        {
            get
            {
                return WindowsFirewallLocalPortsOpener.Instance;
            }
        }

        /// <summary>
        /// False whenever AppStatus reports it is initialized; otherwise true only for an OS
        /// version of 6.0 or above, so 10.0 passes and 5.1 fails.
        /// </summary>
        public bool AdequateWindowsVersion
        {
            get
            {
                if (AppStatus.IsInitialized()) return false;

                Version v = Environment.OSVersion.Version;
                Version minimum = new Version(6, 0);
                if (v >= minimum)
                {
                    return true;
                }
                else return false;
            }
        }

        /// <summary>
        /// Adds a message for the first problem found (a product claiming the firewall, the
        /// firewall being off, or the check itself failing); an unchanged list means the firewall
        /// looks usable.
        /// </summary>
        private static void CheckIfWindowsFirewallHasActiveProductOptions(List<Obvilin.ProviderInterface.DiagnosticMessage> toList)
        {
            try
            {
                //Detect if there are any antivirus products that might have taken control of the Windows Firewall.

                string suspicionDisplayName = null;

                //The firewall product interfaces don't exist before Windows 2008 / Vista.
                if (WindowsVersion.GetCurrentWindowsVersionAndGeneration().Item2 >= WindowsVersion.WindowsVersionGeneration.WinVista)
                {
                    try
                    {
                        // Any COM failure inside this block leaves suspicionDisplayName null, and
                        // the method falls through to the profile check.
                        INetFwProducts netFwProducts = (INetFwProducts)Activator.CreateInstance(Type.GetTypeFromProgID(xDetectorClientStrings.FirewallPolicyManager));


                        // Items are copied out by index first and only then scanned.
                        var list = new List<INetFwProduct>();

                        for (int i = 0; i < netFwProducts.Count; i++)
                        {
                            list.Add(netFwProducts.Item(i));
                        }

                        foreach (var netFwProduct in list)
                        {
                            object[] arrItems = (object[])(dynamic)netFwProduct.RuleCategories;

                            // When several products claim this category, the last one scanned
                            // decides the message text.
                            if (arrItems.Contains((object)2)) //Firewall rule category
                            {
                                suspicionDisplayName = netFwProduct.DisplayName + xDetectorClientStrings.FirewallClaimsApp + netFwProduct.PathToSignedProductExe + xDetectorClientStrings.FirewallHasActiveRules;
                            }
                        }
                    }
                    catch { } //this test failing is not important
                }

                // A claiming product ends the check here, so the enabled-profile test below is
                // skipped.
                if (suspicionDisplayName != null)
                {
                    toList.Add(new Obvilin.ProviderInterface.DiagnosticMessage(xDetectorClientStrings.FirewallExplanationPre + suspicionDisplayName + xDetectorClientStrings.FirewallExplanationPost, xDetectorClientStrings.ConfusingFirewallSettings));
                    return;
                }


                INetFwPolicy2 netFwPolicy2 = (INetFwPolicy2)System.Activator.CreateInstance(System.Type.GetTypeFromProgID(xDetectorClientStrings.FirewallPolicy2));

                int currentlyActiveWindowsFirewallProfileTypes = netFwPolicy2.CurrentProfileTypes;
                FirewallProfileType[] profilesToCheck = new[] { FirewallProfileType.Domain,
                                             FirewallProfileType.Private,
                                             FirewallProfileType.Public }
                                           .Where(a => ((int)a & currentlyActiveWindowsFirewallProfileTypes) == (int)a).ToArray(); //The profile types are flags; finding profiles active now
                // Becomes true if the firewall is on in at least one currently active profile; if
                // no profile is active, profilesToCheck is empty and the firewall is reported as
                // off.
                bool firewallIsEnabledInOneOrMoreActiveProfiles = false;
                foreach (FirewallProfileType p in profilesToCheck)
                {
                    if (netFwPolicy2[(FirewallProfileType)p]) firewallIsEnabledInOneOrMoreActiveProfiles = true;
                }
                if (!firewallIsEnabledInOneOrMoreActiveProfiles)
                {
                    toList.Add(new Obvilin.ProviderInterface.DiagnosticMessage(xDetectorClientStrings.FirewallOffExplanation, xDetectorClientStrings.FirewallIsOff));

                }


            }
            catch
            {
                // Any exception outside the product scan, such as failing to create the policy
                // object, becomes a message instead of propagating.
                toList.Add(new Obvilin.ProviderInterface.DiagnosticMessage(xDetectorClientStrings.FirewallFailedToCheckLiveness, xDetectorClientStrings.UnableToCheckWindowsFirewalls));
            }

        }

        // ==========================================================================================
        public string ProviderName
        {
            get { return xDetectorClientStrings.WindowsFirewallProviderName; }
        }
        public string FriendlyName
        {
            get { return xDetectorClientStrings.WindowsFirewallProviderFriendlyName; }
        }
        public bool WindowsVersionAllowed
        {
            get { return AdequateWindowsVersion; }
        }
        /// <summary>
        /// The version failure is returned first; otherwise every diagnostic from the firewall
        /// check is attached to the unavailable result, and only an empty list gives IsAvailable.
        /// </summary>
        public ProviderAvailabilityResult CanRunInEnvironment
        {
            get
            {
                var windows  = AdequateWindowsVersion ? ProviderAvailabilityResult.IsAvailable : ProviderAvailabilityResult.IsUnavailableBecause(xDetectorClientStrings.WindowsFirewallIncompatibleWindowsVersion);
                if (!windows.Available) return windows;


                var l = new List<Obvilin.ProviderInterface.DiagnosticMessage>();
                CheckIfWindowsFirewallHasActiveProductOptions(l);
                if (l.Any())
                {
                    return ProviderAvailabilityResult.IsUnavailableBecause(xDetectorClientStrings.WindowsFirewallInterferringFirewalls, l.ToArray());
                }


                return ProviderAvailabilityResult.IsAvailable;
            }
        }
        /// <summary>
        /// Only removes rules from the current policy; it creates none, and no log file is written
        /// when nothing matched.
        /// </summary>
        public void EstablishStructure()
        {
            INetFwPolicy2 netFwPolicy2 = (INetFwPolicy2)System.Activator.CreateInstance(System.Type.GetTypeFromProgID(xDetectorClientStrings.FirewallPolicy2));

            Type netFwRuleInterfaceType = typeof(INetFwRule);
            List<XElement> rulesDisabled = new List<XElement>();

            //Remove the matching rules of our group, recording their properties.
            foreach (INetFwRule netFwRule in netFwPolicy2.Rules.Cast<INetFwRule>().ToList())
            {
                if (netFwRule.Grouping == xDetectorClientStrings.ObvilinFirewallRuleGroupName)
                {
                    // Only group rules whose names contain one of these range texts are removed,
                    // and a name matching the last text must also contain "Jump15".
                    if (netFwRule.Name.Contains("127.0.0.0-127.0.0.0") || netFwRule.Name.Contains("100.64.0.0-100.127.255.255") || (netFwRule.Name.Contains("2001:0db8:0000:0000:0000:0000:0000:0000-2001:0db8:0000:0000:0000:0000:0000:0000") && netFwRule.Name.Contains("Jump15")))
                    {
                        string[] descriptions = netFwRule.Description.Split('\u0001');
                        XElement netFwRuleElement = new XElement("netFwRule");
                        var props = netFwRuleInterfaceType.GetProperties();
                        foreach (PropertyInfo prop in props)
                        {
                            var val = prop.GetValue(netFwRule, null);
                            var wrVal = (val is string) ? ((string)val).Replace('\u0001'.ToString(), " ") : val;
                            netFwRuleElement.SetAttributeValue(prop.Name, wrVal);
                        }

                        rulesDisabled.Add(netFwRuleElement);
                        // The rules are walked from a copy, so removing one leaves the walk intact.
                        netFwPolicy2.Rules.Remove(netFwRule.Name);
                    }
                }
            }

            //Log the detected rules we eliminated
            if (rulesDisabled.Any())
            {
                var logDocument = new XElement("DisabledRulesData");
                logDocument.Add(rulesDisabled.OfType<object>().ToArray());
                var logDocstr = logDocument.ToString();
                // The second-resolution timestamp keeps runs apart; the file goes to the directory
                // of the assembly holding ClientAssemblyMarker, encoded as UTF-8.
                var fileName = "xDisabledRulesData_at_" + DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss") + ".xml";
                var logFilePath = Path.Combine(Path.GetDirectoryName(typeof(ClientAssemblyMarker).Assembly.Location), fileName);
                File.WriteAllText(logFilePath, logDocstr, System.Text.Encoding.UTF8);
            }
        }
        /// <summary>
        /// Brings the group's rules in line with blockingEntries in one pass: index the existing
        /// rules, write one rule per first-byte bucket, then delete the rest. An empty array gives
        /// no groups, so every group rule whose name starts with Jump15Rule is removed.
        /// </summary>
        public void ReplaceBlocksWithNewBlocks(IBlockingEntry[] blockingEntries, BlockingProviderConfigurationValues values, IProviderLog log)
        {
            // The first nine characters of a new GUID plus a resolved suffix prefix every log line
            // of this call, so its lines can be told apart from other runs.
            string txId = Guid.NewGuid().ToString().Substring(0, 9) + StringResolver.GetString(2036205491); //Part of the logging control-flow
            var sw = Stopwatch.StartNew();

            Action<string> innerLog = (a) => log.Log(a, false);
            // Detail lines cost nothing unless the BlockingEntriesProcessingDetails log section is
            // enabled.
            Action<string> detailLog = !wLog2.SpecialLogSectionIsEnabled("BlockingEntriesProcessingDetails") ? (a) => { } : innerLog;


            innerLog(txId + "Reconfiguring firewall module with " + blockingEntries.Length + " blocking entries...");

            INetFwPolicy2 netFwPolicy2 = (INetFwPolicy2)Activator.CreateInstance(Type.GetTypeFromProgID(xDetectorClientStrings.FirewallPolicy2));
            // A snapshot of the rules in the group only; these are the candidates for reuse and
            // removal.
            INetFwRule[] netFwRules = netFwPolicy2.Rules.OfType<INetFwRule>().Where(a => a.Grouping == xDetectorClientStrings.ObvilinFirewallRuleGroupName).ToArray();

            var dynamicRulesToRemove = new List<INetFwRule>();
            var proceduralRulesToRemove = new Dictionary<byte, INetFwRule>();
            // Every name starting with Jump15Rule, the numbered IPv6IN ones included, is queued
            // for removal; a name like Jump15RuleIPv6IN40 is also indexed under 40 for reuse,
            // while a suffix that is not a byte number, e.g. Jump15RuleIPv6INx, is just queued a
            // second time.
            foreach (var rule in netFwRules)
            {
                if (rule.Name.StartsWith("Jump15Rule"))
                {
                    dynamicRulesToRemove.Add(rule);
                    innerLog(txId + "  netFw RULE " + rule.Name + " (remove? not here)");
                }
                if (rule.Name.StartsWith("Jump15RuleIPv6IN"))
                {
                    if (byte.TryParse(rule.Name.Substring("Jump15RuleIPv6IN".Length), out byte ruleFirst))
                    {
                        proceduralRulesToRemove[ruleFirst] = rule; //re-used for same first byte
                        innerLog(txId + "  netFw RULE " + rule.Name + " (remove? zov)");
                    }
                    else
                    {
                        dynamicRulesToRemove.Add(rule);
                    }
                }
            }
            // Buckets first bytes in steps of 20: 47 / 20 = 2, times 20 gives 40; 255 gives 240,
            // so keys are 0, 20, …, 240 and fit in a byte.
            Func<byte, byte> normalizeToFirstBytes = firstByte => (byte)((byte)(firstByte / 20) * 20);


            detailLog(txId + "GroupBlockingEntriesByRange " + sw.Elapsed);
            // Each group of entries sharing a bucket becomes one rule named after its key.
            var newProceduralEntryGroups = blockingEntries.GroupBy(a => normalizeToFirstBytes(IPAddressExtensions.FirstByteOfFirstAddress(a.Range))).ToArray();
            detailLog(txId + string.Format(StringResolver.GetString(2036203679), sw.Elapsed));


            innerLog(txId + string.Format("  Procedural by-base ranges of blocking entries ({0}):  {1}", proceduralRulesToRemove.Count, string.Join(", ", proceduralRulesToRemove.Select(a => a.Value.Name))));
            // Indexed rules are queued for removal again here; a rule reused below is taken back
            // off the list.
            dynamicRulesToRemove.AddRange(proceduralRulesToRemove.Values);


            //Update new "procedural" group-of-ranges rules
            foreach (var group in newProceduralEntryGroups)
            {
                byte firstRangeByte = group.Key;

                string ruleName = "Jump15RuleIPv6IN" + firstRangeByte;

                string ruleDescription = "IPv6 base-wrap "; ;
                bool creatingRuleInsteadOfMutatingIt = true;
                if (proceduralRulesToRemove.TryGetValue(firstRangeByte, out INetFwRule ruleToMutate))
                {
                    ruleDescription = "IPv6 base-wrap (Re-Used Rule) "; ;
                    creatingRuleInsteadOfMutatingIt = false;
                    // RemoveAll drops every queued reference to the reused rule, including the one
                    // from the first loop, so it survives the cleanup.
                    dynamicRulesToRemove.RemoveAll(r => r == ruleToMutate);
                }


                detailLog(txId + "  Creating procedural wrap SW @ " + sw.Elapsed);
                // A fresh rule object comes from the Rule ProgID only when no existing rule has
                // this bucket.
                ruleToMutate = ruleToMutate ?? (INetFwRule)Activator.CreateInstance(Type.GetTypeFromProgID(xDetectorClientStrings.Rule));
                detailLog(txId + "  CATCH THIS - " + sw.Elapsed);


                // Ranges are joined with "," here. The firewall keeps whatever string is assigned,
                // so this separator decides how RemoteAddresses is read.
                string remoteAddresses = string.Join(",", group.Select(a => a.Range));

                detailLog(txId + "  Creating RULE with remote addresses @ " + sw.Elapsed);
                // Name, title, grouping and inbound direction are set only on new rules; a reused
                // rule keeps its own. Title example: key 40 gives "Hex Low 40, Hex High 59".
                if (creatingRuleInsteadOfMutatingIt)
                {
                    string ruleTitle = $"Contains Range Hex Low {firstRangeByte}, Hex High {firstRangeByte + 20 - 1}";
                    ruleToMutate.Name = ruleName;
                    ruleToMutate.Description = ruleTitle;
                    ruleToMutate.Grouping = xDetectorClientStrings.ObvilinFirewallRuleGroupName;

                    ruleToMutate.Direction = NET_FW_RULE_DIRECTION_.NET_FW_RULE_DIR_IN;
                }

                {
                    NET_FW_ACTION_ action = NET_FW_ACTION_.NET_FW_ACTION_BLOCK;
                    if (ruleToMutate.Action != action)
                    {
                        ruleToMutate.Action = action;
                    }

                    bool enabled = true;
                    if (ruleToMutate.Enabled != enabled)
                    {
                        ruleToMutate.Enabled = true;
                    }

                    string localInterfaceTypes = xDetectorClientStrings.AllInterfaces;
                    if (ruleToMutate.InterfaceTypes != localInterfaceTypes)
                    {
                        ruleToMutate.InterfaceTypes = localInterfaceTypes;
                    }

                    if (ruleToMutate.RemoteAddresses != remoteAddresses)
                    {
                        ruleToMutate.RemoteAddresses = remoteAddresses;
                    }

                    detailLog(txId + "  Done creating RULE @ " + sw.Elapsed);
                }


                // A reused rule is already in the policy, so only new rules are added. On failure
                // the rule and exception are logged and rethrown, which ends the call before any
                // leftover rules are removed.
                try
                {
                    if (creatingRuleInsteadOfMutatingIt)
                    {
                        netFwPolicy2.Rules.Add(ruleToMutate);
                    }
                    else
                    {
                        detailLog(txId + "  SKIPPING Add the re-used rule, makes a dupe");
                    }
                }
                catch (Exception ex)
                {
                    innerLog(txId + $"  Blocking {ruleName}: {remoteAddresses} {ruleDescription}");
                    innerLog(txId + $"  Adding rule failed: {ex}");
                    throw;
                }


                detailLog(txId + "  Done adding RULE @ " + sw.Elapsed);
                innerLog(txId + $"  Blocking {ruleName}: {remoteAddresses} {ruleDescription}");
            }


            detailLog(txId + "  Kill the leftovers @ " + sw.Elapsed);
            // Removal runs only after all groups are written, so the new blocks are in place
            // before old rules are deleted by name.
            foreach (var rule in dynamicRulesToRemove)
            {
                netFwPolicy2.Rules.Remove(rule.Name);
            }
            innerLog(txId + "  Removing " + dynamicRulesToRemove.Count() + " rules that no longer respect our newest data...");
            detailLog(txId + "  Kill the leftovers @ " + sw.Elapsed);


            innerLog(txId + "DONE Reconfiguring firewall module");
        }
        public BlockingProviderConfigurationFields RequiredConfigurationFields
        {
            get
            {
                return new BlockingProviderConfigurationFields(false, false, false);
            }
        }


    }
}
