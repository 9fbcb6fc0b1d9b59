/*
 * Defines what a blocking provider exposes to the client: status-change subscription, enabled
 * state, current bans, provider name and condition formatting. The notifier variant adds
 * acknowledgement.
 */
using System;

using Obvilin.Client;
using Obvilin.ClientCommon.WPF;
using Obvilin.ClientCommon.WPF.RadarModels;
using BanInstruction = Obvilin.Client.BanInstruction;

public interface IBlockingClient
{
	void AddStatusChangedHandler(EventHandler<PayloadEventArgs> handler);
	void RemoveStatusChangedHandler(EventHandler<PayloadEventArgs> handler);
	bool IsEnabled();
	BanInstruction[] GetBans();
	string GetProviderName();
	FormattedCondition FormatCondition(RBlockCondition condition);
}

public interface IBlockingNotifier : IBlockingClient
{
	void Acknowledge();
}
