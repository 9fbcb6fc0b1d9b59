/*
 * Builds a command that removes a known endpoint from its license group. When the command runs, it
 * looks for a superuser account among the tracked sessions whose account id matches the group's
 * product id. It then asks for confirmation, force-unpairs the endpoint's node and reloads that
 * account. The command is created only when the host has a known endpoint view model; otherwise
 * RemoveCommand stays null.
 */
using System;
using System.Linq;
using System.Reactive;
using ReactiveUI;
using Shell;
using Obvilin.RelayCommunicationCommon;
using Obvilin.Service.Shared;
using Obvilin.Console.Windows.Controls;

internal sealed class EndpointRemovalViewModel
{
	public EndpointRemovalViewModel(EndpointItemViewModel host)
	{
		var knownEndpointViewModel = host.KnownEndpointViewModel;if(knownEndpointViewModel is not null)
		{
			var group=knownEndpointViewModel.CurrentAccountAndLicenseGroup;

			RemoveCommand=ReactiveCommand.CreateFromTask(async ()=>
			{
				var upgradeService=Shell.App.Current().GetActivityTracker();
				// A null group gives a null product id to compare against; with no matching
				// superuser, membership is null and the command does nothing.
				EditedAccount? membership=EditedAccount.FromSessions(upgradeService).FirstOrDefault(a=>a.GetAccountId()==group?.GetProductId()&&a.IsSuperuser());
				if(membership is not null)
				{
					membership.SetDirectory(Shell.App.Current().GetDirectoryClient());
					if(MessageBoxHelper.Confirm(StringTable.Lookup(-274403283)+knownEndpointViewModel.MajorDetail+StringTable.Lookup(-274403228),StringTable.Lookup(-274402441), StringTable.Lookup(-274402408), StringTable.Lookup(-274413991))==System.Windows.MessageBoxResult.OK)
					{
						// Unpairing comes before the reload so the reloaded account reflects the
						// removed node.
						await membership.ForceUnpairNodeAsync(knownEndpointViewModel.NodeID);
						await membership.LoadAsync(Shell.App.Current().GetDirectoryClient(), null);
					}
				}
			});
		}
	}
	public ICurrentValue<LicenseState> GetStates()=>states.CurrentValue;
	private readonly MutableCurrentValue<LicenseState> states;
	public ReactiveCommand<Unit, Unit>? RemoveCommand
{
		get
{
	return removeCommand;}
		set
{
	removeCommand=value;}}
	private ReactiveCommand<Unit, Unit>? removeCommand;
	public sealed record LicenseState(AuthenticationTicketUserPermission? Mode, bool Enabled);
}
