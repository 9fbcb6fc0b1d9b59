/*
 * Declares contracts for reporting whether a firewall integration is supported, and for pushing
 * the current ban list and firewall openings to it.
 */
using System;
using System.Collections.Generic;

using Obvilin.Client;
using Obvilin.ProviderInterface;

public interface ISupportInfoProvider
{
	SupportResult CheckSupport();
	string GetSupportMessage();
}

internal interface IFirewallSynchronizer : ISupportInfoProvider, IDisposable
{
	void SyncBans(BanInstruction[] bans, string reason);
	void SyncOpenings(IEnumerable<FirewallOpening> openings, IProviderLog log);
}
